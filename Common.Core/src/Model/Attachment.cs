using System;

namespace Common.Core.Model
{
    /// <summary>
    /// One file attached to a record (server method ATTACHMENTS.GETLIST); Ndor is its number within the record.
    /// </summary>
    public class Attachment
    {
        public int Ndor { get; set; }

        public string FileName { get; set; }

        public string User { get; set; }

        public DateTime DateTimeAdd { get; set; }

        public bool IsMy { get; set; }

        public string FileExt { get; set; }
    }
}
