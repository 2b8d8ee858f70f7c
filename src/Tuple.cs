/*
 * Holds two or three untyped values, read back through Param1 to Param3. The panel packs a button
 * ID and an opportunity guid into one to pass both as a single object.
 */
using System;

namespace Sims3.UI
{
    public class Tuple
    {
        private object mParam1;
        private object mParam2;
        private object mParam3;

        /// <summary>
        /// Param3 stays null with this constructor.
        /// </summary>
        public Tuple(Object param1, Object param2)
        {
            mParam1 = param1;
            mParam2 = param2;
        }

        public Tuple(Object param1, Object param2, Object param3)
        {
            mParam1 = param1;
            mParam2 = param2;
            mParam3 = param3;
        }

        public Object Param1
        {
            get
            {
                return mParam1;
            }
        }

        public Object Param2
        {
            get
            {
                return mParam2;
            }
        }

        public Object Param3
        {
            get
            {
                return mParam3;
            }
        }
    }
}
