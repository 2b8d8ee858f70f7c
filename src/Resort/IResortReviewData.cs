/*
 * A resort review with a rating, the reviewer's name and age, and review points that each hold a
 * base string, an index and a gender flag.
 */
using System;
using System.Collections.Generic;

namespace Sims3.UI.Resort
{
    public interface IResortReviewData
    {
        List<IResortReviewPoint> ReviewPoints { get; }
        int Age { get; }
        uint Rating { get; }
        string ReviewerName { get; }
    }
    public interface IResortReviewPoint
    {
        string BaseString { get; }
        uint Index { get; }
        bool IsFemale { get; }
    }
}
