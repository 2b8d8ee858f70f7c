/*
 * Defines the dream and promise model that the UI talks to. A dream is read-only data: texts, two
 * thumbnails, category flags, points and progress text. The model announces changes through one
 * event per kind of change plus a full refresh, and it takes reports of removed, promised, broken
 * and fulfilled promises through matching methods.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.GameEntry;

namespace Sims3.UI.Hud
{
    public interface IDreamAndPromise
    {
        string Name { get; }

        string ToolTipText { get; }

        ThumbnailKey PrimaryIcon { get; }

        ThumbnailKey SecondaryIcon { get; }

        bool IsSecondaryIconFullSize { get; }

        bool IsMajorWish { get; }

        bool IsHelperDream { get; }

        bool IsOneOffDream { get; }

        bool IsMLCrisisDream { get; }

        bool IsTeenMoodSwingDream { get; }

        bool IsHolidayDream { get; }

        float AchievementPoints { get; }

        string[] DescriptionBullets { get; }

        string AmountCompleted { get; }
    }

    public delegate void DreamAndPromiseDelegate(IDreamAndPromise dream);
    /// <summary>
    /// Promises arrive as a fixed array and dreams as a growable list.
    /// </summary>
    public delegate void DreamAndPromiseRefreshDelegate(IDreamAndPromise[] promises, List<IDreamAndPromise> dreams);
    /// <summary>
    /// Results come back through out parameters, so when several handlers subscribe to an event of
    /// this type, only the last handler's values reach the caller.
    /// </summary>
    public delegate void DreamsAndPromisesVerifyDelegate(out IDreamAndPromise[] promises, out List<IDreamAndPromise> dreams);

    /// <summary>
    ///  Model represents domain logic for dream and promise system.
    /// </summary>
    public interface IDreamsAndPromisesModel
    {
        event DreamAndPromiseDelegate AddDream;
        event DreamAndPromiseDelegate RemoveDream;
        event DreamAndPromiseDelegate PromiseDream;
        event DreamAndPromiseDelegate BreakPromise;
        event DreamAndPromiseDelegate FulfillPromise;
        event DreamAndPromiseRefreshDelegate RefreshAll;
        event DreamsAndPromisesVerifyDelegate VerifyUI;

        void DreamRemoved(IDreamAndPromise dream);
        void DreamPromised(IDreamAndPromise dream);
        void PromiseBroken(IDreamAndPromise dream);
        void PromiseFullfilled(IDreamAndPromise dream);

        bool IsLifetimeWishForChild(IDreamAndPromise dream);

        bool ShouldShowMidlifeCrisisPromisePrompt();

        void Init();
        void Shutdown();

        int MajorWishIndex { get; }
    }
}
