/*
 * Enumerates three date formats for a field: Date, DateTime and Seconds.
 */
using System;

namespace Wms.Model
{
    public enum FieldDateFormat
    {
        Date,
        DateTime,
        Seconds
    }
}
