/*
 * Internal contract for a field with a name, a required flag and a DataType.
 */
using System;

namespace Wms.Model
{
    interface ICustomField
    {
        string Name { get; set; }
        bool IsRequired { get; set; }
        DataType Type { get; set; }
    }
}
