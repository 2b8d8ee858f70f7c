/*
 * Callback that reports the new EditTownTool.Type after a tool change.
 */
using System;

using Sims3.UI.Controller;

namespace Sims3.UI.GameEntry
{
	public delegate void EditTownToolChange(EditTownTool.Type newType);
}
