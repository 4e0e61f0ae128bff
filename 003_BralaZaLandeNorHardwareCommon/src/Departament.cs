using System;

namespace BralaZa.LandeNor.Hardware.Common
{
    /// <summary>
    /// Класс отделов на ККТ
    /// Служит для построения массива отделов в UI-агенте
    /// </summary>
    public class Departament
    {
        /// <summary>
        /// Parameterless constructor leaves Name null and Index 0.
        /// </summary>
        public Departament()
        {
        }

        public Departament(int index, string name)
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

        /// <summary>
        /// Номер секции
        /// </summary>
        public int Index
        {
            get { return fIndex; }
            set { fIndex = value; }
        }
    }
}
