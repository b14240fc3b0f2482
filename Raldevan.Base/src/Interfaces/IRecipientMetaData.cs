/*
 * Recipient name, address type, raw address and SMTP address, with the recipient type as an int.
 */
namespace Raldevan.Base.Interfaces
{
    public interface IRecipientMetaData
    {
        string DisplayName { get; set; }
        int RecipientType { get; set; }
        string AddressType { get; set; }
        string Address { get; set; }
        string SmtpAddress { get; set; }
    }
}
