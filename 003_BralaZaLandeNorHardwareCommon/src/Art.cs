/*
 * Pairs an integer index with a name; the parameterless constructor leaves Index at 0 and Name
 * null until the properties are assigned.
 */
using System;

namespace BralaZa.LandeNor.Hardware.Common
{
    public class Art
    {
        public Art()
        {
        }

        public Art(int index, string name)
        {
            Index = index;
            Name = name;
        }

        private string fName;

        public string Name
        {
            get { return fName; }
            set { fName = value; }
        }

        private int fIndex;

        public int Index
        {
            get { return fIndex; }
            set { fIndex = value; }
        }
    }
}
