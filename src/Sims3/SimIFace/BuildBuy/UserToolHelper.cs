/*
 * Wraps an existing window handle in a Window subclass whose Init does nothing, not even call the
 * base Init.
 */
using System;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.UI.Dialogs;

namespace Sims3.SimIFace.BuildBuy
{
    public class UserToolHelper : Window
    {
        public UserToolHelper(System.UInt32 winHandle)
            : base(winHandle)
        { }

        public override void Init()
        {
        }
    }
}
