/*
 * Attaches a numeric property ID to a property, readable back through PropertyID; allowed once per
 * property and inherited by overrides.
 */
using System;

namespace Sims3.UI
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class DesignerEditable : Attribute
    {
        private UInt32 mPropertyID;
        public DesignerEditable(uint propertyID)
        {
            mPropertyID = propertyID;
        }
        public uint PropertyID
        {
            get { return mPropertyID; }
        }
    }

}
