/*
 * A per-frame task that turns a Sim head in a scene window toward the cursor. Each Simulate passes
 * the cursor's offset from a fixed origin, clamped to length 128. When focus is off, it passes a
 * zero offset instead.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.Hud
{
    class SimHeadUpdater : Task
    {
        BabyMakerSceneWindow mHeadSceneWindow;
        Vector2 mOriginPosition;

        /// <summary>
        /// Static, so one SetInFocus call affects every updater, and each new updater resets it to
        /// false.
        /// </summary>
        static bool mbInFocus;

        public SimHeadUpdater(BabyMakerSceneWindow window, Vector2 origin)
        {
            mHeadSceneWindow = window;
            mOriginPosition = origin;
            mbInFocus = false;
        }

        public static void SetInFocus(bool inFocus)
        {
            mbInFocus = inFocus;
        }

        public override void Simulate()
        {
            Vector2 delta = new Vector2(0, 0);
            if (mbInFocus == true)
            {
                delta = mOriginPosition - UIManager.GetCursorPosition();
                float lenSqr = delta.LengthSqr();
                // Compares squared lengths to avoid a square root. For example, an offset of (300,
                // 0) becomes (128, 0).
                if (lenSqr > 128 * 128)
                {
                    delta.Normalize();
                    delta *= 128;
                }
            }

            mHeadSceneWindow.SetupSimHeadScene(delta);
        }
    }
}
