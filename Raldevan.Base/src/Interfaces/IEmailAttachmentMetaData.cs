/*
 * Attachment name, type and size. Size is an int, so it tops out at int.MaxValue.
 */
using System;

namespace Raldevan.Base.Interfaces
{
    public interface IEmailAttachmentMetaData
    {
        string DisplayName { get; set; }
        string Type { get; set; }
        int Size { get; set; }
    }
}
