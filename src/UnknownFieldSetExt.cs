using System;

namespace Google.Protobuf
{
    /// <summary>
    /// The generated parsers hand every field the schema lacks to MergeFieldFrom here (the build
    /// rewrites their calls to UnknownFieldSet), so a parse notes that the data held such a field.
    /// </summary>
    public static class UnknownFieldSetExt
    {
        public static bool HasUnknownFields { get; set; }

        public static UnknownFieldSet MergeFieldFrom(UnknownFieldSet unknownFields, CodedInputStream input)
        {
            HasUnknownFields = true;
            return UnknownFieldSet.MergeFieldFrom(unknownFields, input);
        }

        public static UnknownFieldSet MergeFieldFrom(UnknownFieldSet unknownFields, ref ParseContext ctx)
        {
            HasUnknownFields = true;
            return UnknownFieldSet.MergeFieldFrom(unknownFields, ref ctx);
        }
    }

    public class UnknownFieldException : Exception
    {
        public UnknownFieldException() : base("The configuration holds fields that its format does not know.")
        {
        }
    }
}
