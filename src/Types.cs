/*
 * Gives identifiers, sizes and UTF-16 buffers their own small reference types. Each id or size
 * class wraps one ulong and has three constructors: one copies another instance, one takes a value
 * and one sets zero. Because the classes are distinct, the compiler rejects passing one kind of id
 * where another is expected. TStringUTF16 instead owns a ushort array.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Runtime.CompilerServices;

namespace ValdeVo.PDFEngine
{
    public class THitID
    {
        public ulong id;

        /// <summary>
        /// The value is copied into a separate object, so later changes to rhs.id do not affect
        /// this one. A null rhs throws NullReferenceException.
        /// </summary>
        public THitID(THitID rhs)
        {
            this.id = rhs.id;
        }

        public THitID(ulong _id)
        {
            this.id = _id;
        }

        public THitID()
        {
            this.id = 0UL;
        }
    }

    public class TResultID
    {
        public ulong id;

        public TResultID(TResultID rhs)
        {
            this.id = rhs.id;
        }

        public TResultID(ulong _id)
        {
            this.id = _id;
        }

        public TResultID()
        {
            this.id = 0UL;
        }
    }

    public class TEngineID
    {
        public ulong id;

        public TEngineID(TEngineID rhs)
        {
            this.id = rhs.id;
        }

        public TEngineID(ulong _id)
        {
            this.id = _id;
        }

        public TEngineID()
        {
            this.id = 0UL;
        }
    }

    public class TProfileID
    {
        public ulong id;

        public TProfileID(TProfileID rhs)
        {
            this.id = rhs.id;
        }

        public TProfileID(ulong _id)
        {
            this.id = _id;
        }

        public TProfileID()
        {
            this.id = 0UL;
        }
    }

    /// <summary>
    /// CProgress builds this type from the uint string id it gets from native callbacks, widening
    /// the value to ulong.
    /// </summary>
    public class TStringID
    {
        public ulong id;

        public TStringID(TStringID rhs)
        {
            this.id = rhs.id;
        }

        public TStringID(ulong _id)
        {
            this.id = _id;
        }

        public TStringID()
        {
            this.id = 0UL;
        }
    }

    /// <summary>
    /// Unlike the id classes, this one names its field size, but it follows the same
    /// three-constructor pattern.
    /// </summary>
    public class TSizeType
    {
        public ulong size;

        public TSizeType(TSizeType rhs)
        {
            this.size = rhs.size;
        }

        public TSizeType(ulong _size)
        {
            this.size = _size;
        }

        public TSizeType()
        {
            this.size = 0UL;
        }
    }

    public class TStringUTF16
    {
        public ushort[] str;

        public TStringUTF16(TStringUTF16 rhs)
        {
            // The copy gets its own array, so writing into either object's buffer leaves the other
            // unchanged. A null rhs or rhs.str throws.
            ushort[] array = rhs.str;
            this.str = new ushort[array.Length];
            array.CopyTo(this.str, 0);
        }

        public TStringUTF16(uint size)
        {
            // size is a count of UTF-16 code units, each starting at zero; for example, size 4
            // gives four zero units.
            this.str = new ushort[size];
        }
    }

    public class TDynParamID
    {
        public ulong id;

        public TDynParamID(TDynParamID rhs)
        {
            this.id = rhs.id;
        }

        public TDynParamID(ulong _id)
        {
            this.id = _id;
        }

        public TDynParamID()
        {
            this.id = 0UL;
        }
    }
}
