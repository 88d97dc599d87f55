/*
 * Defines the base that every parsed message derives from, which holds the stream it reads from,
 * along with the exception types raised when parsing fails. The validation errors form a hierarchy
 * under KaitaiStructError, which puts the source path at the start of every message.
 * ValidationFailedError also adds the stream position at the moment it is built, so the error
 * should be created while the stream still sits at the offending field. Subclasses keep the
 * expected, actual or bound values in protected fields and show byte arrays as hex lists so
 * messages stay readable.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Kaitai;

namespace Kaitai
{
    [ExcludeFromCodeCoverage]
    public abstract class KaitaiStruct
    {
        /// <summary>
        /// Shared with derived parsers, which read their fields from it directly; only the
        /// constructor assigns it.
        /// </summary>
        protected KaitaiStream m_io;

        /// <summary>
        /// Gets the <see cref="KaitaiStream"/> defining the component's input/output and serialisation
        /// </summary>
        public KaitaiStream M_Io { get { return m_io; } }

        /// <summary>
        /// Only stores the stream; derived classes do the reading themselves, usually from their
        /// own constructors.
        /// </summary>
        public KaitaiStruct(KaitaiStream io)
        {
            m_io = io;
        }
    }

    [ExcludeFromCodeCoverage]
    public class UndecidedEndiannessError : Exception
    {
        public UndecidedEndiannessError() : base("Unable to decide on endianness") { }
        public UndecidedEndiannessError(string msg) : base(msg) { }
        public UndecidedEndiannessError(string msg, Exception inner) : base(msg, inner) { }
    }

    [ExcludeFromCodeCoverage]
    public class KaitaiStructError : Exception
    {
        protected string srcPath;
        /// <summary>
        /// The text handed to Exception becomes "srcPath: msg", so the path always leads the
        /// message even though srcPath is also kept on its own.
        /// </summary>
        public KaitaiStructError(string msg, string srcPath) : base(srcPath + ": " + msg)
        {
            this.srcPath = srcPath;
        }
    }

    [ExcludeFromCodeCoverage]
    public class ValidationFailedError : KaitaiStructError
    {
        protected KaitaiStream io;

        /// <summary>
        /// io.Pos is read here, at construction, so the reported position is where the stream stood
        /// when the error was created, not where it was thrown or caught.
        /// </summary>
        public ValidationFailedError(string msg, KaitaiStream io, string srcPath) : base("at pos " + io.Pos + ": validation failed: " + msg, srcPath)
        {
            this.io = io;
        }

        /// <summary>
        /// Renders bytes as two-digit uppercase hex separated by single spaces inside brackets, for
        /// example {0x0A, 0xFF} gives "[0A FF]" and an empty array gives "[]".
        /// </summary>
        protected static string ByteArrayToHex(byte[] arr)
        {
            var result = new System.Text.StringBuilder("[");
            for (int i = 0; i < arr.Length; i++)
            {
                if (i > 0)
                {
                    result.Append(' ');
                }
                result.Append(String.Format("{0:X2}", arr[i]));
            }
            result.Append(']');
            return result.ToString();
        }
    }

    [ExcludeFromCodeCoverage]
    public class ValidationNotEqualError : ValidationFailedError
    {
        protected object expected;
        protected object actual;

        /// <summary>
        /// C# picks this overload for byte[] arguments, so both values appear as hex lists; the
        /// object overload below relies on each value's string form instead.
        /// </summary>
        public ValidationNotEqualError(byte[] expected, byte[] actual, KaitaiStream io, string srcPath) : base("not equal, expected " + ByteArrayToHex(expected) + ", but got " + ByteArrayToHex(actual), io, srcPath)
        {
            this.expected = expected;
            this.actual = actual;
        }

        public ValidationNotEqualError(object expected, object actual, KaitaiStream io, string srcPath) : base("not equal, expected " + expected + ", but got " + actual, io, srcPath) {
            this.expected = expected;
            this.actual = actual;
        }
    }

    [ExcludeFromCodeCoverage]
    public class ValidationLessThanError : ValidationFailedError
    {
        protected object min;
        protected object actual;

        /// <summary>
        /// Same split as the equality error: byte arrays are shown as hex, and any other bound and
        /// value through their string form.
        /// </summary>
        public ValidationLessThanError(byte[] min, byte[] actual, KaitaiStream io, string srcPath) : base("not in range, min " + ByteArrayToHex(min) + ", but got " + ByteArrayToHex(actual), io, srcPath)
        {
            this.min = min;
            this.actual = actual;
        }

        public ValidationLessThanError(object min, object actual, KaitaiStream io, string srcPath) : base("not in range, min " + min + ", but got " + actual, io, srcPath)
        {
            this.min = min;
            this.actual = actual;
        }
    }

    [ExcludeFromCodeCoverage]
    public class ValidationGreaterThanError : ValidationFailedError
    {
        protected object max;
        protected object actual;

        public ValidationGreaterThanError(byte[] max, byte[] actual, KaitaiStream io, string srcPath) : base("not in range, max " + ByteArrayToHex(max) + ", but got " + ByteArrayToHex(actual), io, srcPath)
        {
            this.max = max;
            this.actual = actual;
        }

        public ValidationGreaterThanError(object max, object actual, KaitaiStream io, string srcPath) : base("not in range, max " + max + ", but got " + actual, io, srcPath)
        {
            this.max = max;
            this.actual = actual;
        }
    }

    [ExcludeFromCodeCoverage]
    public class ValidationNotAnyOfError : ValidationFailedError
    {
        protected object actual;

        /// <summary>
        /// Holds only the rejected value; the list of allowed values is not kept in the error or
        /// its message.
        /// </summary>
        public ValidationNotAnyOfError(object actual, KaitaiStream io, string srcPath) : base("not any of the list, got " + actual, io, srcPath)
        {
            this.actual = actual;
        }
    }

    [ExcludeFromCodeCoverage]
    public class ValidationNotInEnumError : ValidationFailedError
    {
        protected object actual;

        public ValidationNotInEnumError(object actual, KaitaiStream io, string srcPath) : base("not in the enum, got " + actual, io, srcPath)
        {
            this.actual = actual;
        }
    }

    [ExcludeFromCodeCoverage]
    public class ValidationExprError : ValidationFailedError
    {
        protected object actual;

        public ValidationExprError(object actual, KaitaiStream io, string srcPath) : base("not matching the expression, got " + actual, io, srcPath)
        {
            this.actual = actual;
        }
    }
}
