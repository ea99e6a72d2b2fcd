/*
 * Declares two exception types that add no fields or logic of their own: every constructor hands
 * its message, inner cause or serialized state straight to System.Exception, so callers tell the
 * two failures apart only by the caught type.
 */
using System;


namespace ExcelTableReader
{
    [Serializable()]
    public class ExcelTableIncorrectValueTypeException : System.Exception
    {
        public ExcelTableIncorrectValueTypeException() : base() { }
        public ExcelTableIncorrectValueTypeException(string message) : base(message) { }
        public ExcelTableIncorrectValueTypeException(string message, System.Exception inner) : base(message, inner) { }

        /// <summary>
        /// Runtime serialization calls this constructor to rebuild a deserialized instance; base
        /// restores the message and inner exception.
        /// </summary>
        protected ExcelTableIncorrectValueTypeException(System.Runtime.Serialization.SerializationInfo info, 
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    public class ExcelTableValueMissingException : System.Exception
    {
        public ExcelTableValueMissingException() : base() { }
        public ExcelTableValueMissingException(string message) : base(message) { }
        public ExcelTableValueMissingException(string message, System.Exception inner) : base(message, inner) { }

        /// <summary>
        /// Same deserialization hook as the other type's; nothing extra is stored, so nothing extra
        /// is restored.
        /// </summary>
        protected ExcelTableValueMissingException(System.Runtime.Serialization.SerializationInfo info, 
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
