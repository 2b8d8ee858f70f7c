/*
 * Holds one course's schedule for display: the start time as both a float and a text string, plus
 * end time, first day, location name and icon, and class days.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI.Controller.HUD
{
    public struct UIAcademicCourseInfo
    {
        public float StartTimeFloat;
        public int FirstDay;
        public String CourseName;
        public String LocationName;
        public ThumbnailKey LocationIcon;
        public String StartTime;
        public String EndTime; 
        public String DaysWithClass;

    }
}
