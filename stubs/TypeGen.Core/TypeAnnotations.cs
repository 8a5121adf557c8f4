// Stand-in for TypeGen.Core (the TypeScript generator's attributes), which NuGet here doesn't serve.
// The attributes only mark the models for the generator and have no behaviour.
using System;

namespace TypeGen.Core.TypeAnnotations
{
    public enum TsType
    {
        String
    }

    public class ExportTsInterfaceAttribute : Attribute
    {
    }

    public class ExportTsEnumAttribute : Attribute
    {
    }

    public class TsDefaultExportAttribute : Attribute
    {
        public TsDefaultExportAttribute(bool enabled)
        {
        }
    }

    public class TsOptionalAttribute : Attribute
    {
    }

    public class TsIgnoreAttribute : Attribute
    {
    }

    public class TsStringInitializersAttribute : Attribute
    {
        public TsStringInitializersAttribute(bool enabled)
        {
        }
    }

    public class TsTypeAttribute : Attribute
    {
        public TsTypeAttribute(TsType type)
        {
        }

        public TsTypeAttribute(string typeName, string importPath)
        {
        }
    }
}
