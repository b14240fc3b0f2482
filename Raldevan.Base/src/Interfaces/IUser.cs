/*
 * Read-only profile, identity and token strings for a user, plus TryLoggedInAsync. That method
 * reports login success and takes an optional flag to force a refresh.
 */
using System.Threading.Tasks;

namespace Raldevan.Base.Interfaces
{
    public interface IUser
    {
        string Name { get; }
        string DisplayName { get; }
        string FirstName { get; }
        string LastName { get; }
        string EmailAddress { get; }
        string ImageSource { get; }
        string Id { get; }
        string CustomerId { get; }
        string AccessToken { get; }
        string RefreshToken { get; }
        Task<bool> TryLoggedInAsync(bool forceRefresh = false);
    }
}
