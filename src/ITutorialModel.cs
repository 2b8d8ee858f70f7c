using System.Collections.Generic;

namespace Sims3.UI
{
    /// <summary>
    /// An interface to define the tutorial model.
    /// </summary>
    public interface ITutorialModel
    {
        /// <summary>
        /// Trigger the requested tutorial.
        /// </summary>
        void TriggerTutorial(TutorialTriggers trigger);

        /// <summary>
        /// Returns true if the Tutorial is currently running. Used to determine when interface responsiveness changes.
        /// </summary>
        bool IsTutorialRunning();

        /// <summary>
        /// These focus, grid and wall-mode hooks forward UI events to the tutorial.
        /// </summary>
        bool IsDoTutorial { get; }

        List<TutorialetteDialog.TutorialetteData> Tutorialettes { get; }

        void FocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs);

        void FocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs);

        void CellMouseOver(WindowBase sender, UIGridMouseEventArgs args);

        void WallModeClicked(bool open);
        /// <summary>
        /// The tutorial is identified by an integer.
        /// </summary>
        void ClearTutorial(int tutorial);
        void QuitTutorial();
        void ResetTutorial();
        /// <summary>
        /// callIfExited runs only if the tutorial actually exits; ForceExitTutorial does not ask
        /// the user.
        /// </summary>
        void ExitTutorial(Function callIfExited);
        void ForceExitTutorial();

        /// <summary>
        /// Determine whether or not the user wishes to exit the tutorial.
        /// </summary>
        /// <returns>True if it's ok to exit.</returns>
        bool AreYouExitingTutorial();

        event System.EventHandler LessonYes;
        event System.EventHandler LessonClosed;
        event System.EventHandler LessonNever;
        event PageUpdatedCallback PageUpdated;

        /// <summary>
        /// Each On* method raises its matching event.
        /// </summary>
        void OnLessonYes();
        void OnLessonClosed();
        void OnLessonNever();
        /// <summary>
        /// currentPage is read together with numberOfPages for the named lesson.
        /// </summary>
        void OnPageUpdated(string lessonName, int currentPage, int numberOfPages);
    }
}
