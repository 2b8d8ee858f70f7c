/*
 * Callback that reports a lesson name with its current page and total page count.
 */
namespace Sims3.UI
{
    public delegate void PageUpdatedCallback(string lessonName, int currentPage, int numberOfPages);
}
