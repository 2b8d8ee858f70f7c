/*
 * Identifies an opportunity by a single Guid property.
 */
using System;

namespace Sims3.UI.Hud
{
    public interface IOpportunity
    {
        Guid Guid { get; }
    }
}
