/*
 * Generic sender-and-args handler constrained to UIEventArgs, plus a factory delegate returning
 * fresh args.
 */
namespace Sims3.UI
{
    public delegate void UIEventHandler<ArgsType>(WindowBase sender, ArgsType eventArgs)
        where ArgsType : UIEventArgs;

    public delegate UIEventArgs UIEventCreator();
}
