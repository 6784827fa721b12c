/*
 * Wraps a pointer to a native COM VARIANT. The constructor copies its header into a managed struct
 * and keeps the pointer. Vt works on that copy, while Object reads the native memory again.
 */
using System;
using System.Runtime.InteropServices;

namespace SigIDpActiveX
{
    class ComVariant
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct Variant
        {
            public ushort vt;
            public ushort wReserved1;
            public ushort wReserved2;
            public ushort wReserved3;
            /// <summary>
            /// The two ints hold the raw value bits, read according to vt.
            /// </summary>
            public int data01;
            public int data02;
        }

        private Variant _variant;
        private IntPtr _variantPtr;

        public ComVariant(int variantPtr) : this((IntPtr)variantPtr)
        {
        }

        public ComVariant( IntPtr variantPtr)
        {
            _variant = (Variant)Marshal.PtrToStructure(variantPtr, typeof(Variant));
            _variantPtr = variantPtr;
        }
        public VarEnum Vt
        {
            get
            {
                return (VarEnum)_variant.vt;
            }
            set
            {
                // Changes only the managed copy, never the native VARIANT that Object reads.
                _variant.vt = (ushort)value;
            }
        }
        public Object Object
        {
            get
            {
                // Reads the native memory on each call, so the pointer must still be valid.
                return Marshal.GetObjectForNativeVariant(_variantPtr);
            }
        }
    }
}
