/*
 * A selectable interaction tone; Modifiable returns a reason through its out parameter, and
 * ProgressChanged passes the tone whose progress changed.
 */
using System;

namespace Sims3.UI.Hud
{
    public delegate void ToneProgressChangedDelegate(ITone tone);

    public interface ITone
    {
        bool Modifiable(out string reason);
        string Name();
        string Description();
        bool IsProgressTone { get; }
        float Progress { get; }
        event ToneProgressChangedDelegate ProgressChanged;
    }
}
