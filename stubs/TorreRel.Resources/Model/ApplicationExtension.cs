// Stand-in for the TorreRel identity provider's SDK (TorreRel.Resources), which no registry serves:
// one application extension of a mapping request: its kind, its value and the operation (ADD, UPDATE, REMOVE).
using TorreRel.Resources.Enums;

namespace TorreRel.Resources.Model
{
    public class ApplicationExtension
    {
        public ApplicationExtension(ApplicationExtensionLkUp extension, string value, string operation)
        {
            Extension = extension;
            Value = value;
            Operation = operation;
        }

        public ApplicationExtensionLkUp Extension { get; }

        public string Value { get; }

        public string Operation { get; }
    }
}
