/*
 * Adds close-button handling shared by HUD panels: after base setup, `Init` looks up a close
 * button in the panel's own ID block and routes its clicks to the HUD controller.
 */
namespace Sims3.UI.Hud
{
    internal abstract class Panel : Window
    {
        public Panel(uint winHandle)
        : base(winHandle)
        {
        }

        public override void Init()
        {
            base.Init();

            // Keeps the upper 24 bits of this panel's ID and sets the low byte to 1, so 0x2FA51C00
            // gives 0x2FA51C01; if no such button exists, nothing is wired.
            uint closeButtonId = (CustomControlID & 0xFFFFFF00) + (uint)ControlIDs.Close;
            Button closeButton = GetChildByID(closeButtonId, true) as Button;
            if (closeButton != null)
            {
                closeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClose);
            }
        }

        void OnClose(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            HudController.Instance.ClosePanel(this);
        }

        enum ControlIDs : int
        {
            Close = 0x0001,
        }
    }
}
