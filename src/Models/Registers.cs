/*
 * Turns bit offsets within a table into "register.bit" labels. Registers is a list whose UpdateAll
 * relabels every entry with the same starting register and register size.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SelraNia.Mvvm;

namespace SelraNia.Models
{
    public class Register : ObservableObject
    {
        private int _tableOffset;
        private string _registerBitOffset;

        public int TableOffset
        {
            get { return _tableOffset; }
            set { Set(ref _tableOffset, value); }
        }
        public string RegisterBitOffset
        {
            get { return _registerBitOffset; }
            set { Set(ref _registerBitOffset, value); }
        }

        public void Update(int beginningRegister, int registerSizeBits)
        {
            // For example, offset 37 with 16-bit registers starting at 100 gives 37/16 = 2 and
            // 37%16 = 5, so the label is "102.5". A registerSizeBits of 0 throws
            // DivideByZeroException.
            RegisterBitOffset = String.Format("{0}.{1}", ((TableOffset / registerSizeBits) + beginningRegister), (TableOffset % registerSizeBits));
        }
    }

    public class Registers : List<Register>
    {
        public void UpdateAll(int beginningRegister, int registerSizeBits)
        {
            foreach (var x in this)
            {
                x.Update(beginningRegister, registerSizeBits);
            }
        }
    }
}
