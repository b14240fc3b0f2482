/*
 * Exposes the signed-in user's profile claims and tokens by reading them from the token vault on
 * every property access, so each value reflects whatever tokens the vault holds at that moment.
 * Login checks go to the auth client, which is handed this instance.
 */
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;

namespace Raldevan.Shared.User
{
    public class User : IUser
    {
        private readonly IAuth0Client _auth0Client;
        private readonly ITokenVault _tokenVault;

        public User(IAuth0Client auth0Client, ITokenVault tokenVault)
        {
            _auth0Client = auth0Client;
            _tokenVault = tokenVault;
        }

        public string Name => LoginClaimValue("name");
        /// <summary>
        /// A null claim is treated as empty by the concatenation, so a given name of Ann with no
        /// family name yields "Ann ".
        /// </summary>
        public string DisplayName => FirstName + " " + LastName;
        public string FirstName => LoginClaimValue("given_name");
        public string LastName => LoginClaimValue("family_name");
        /// <summary>
        /// Read from the subject claim, not from an email claim.
        /// </summary>
        public string EmailAddress => LoginClaimValue("sub");
        public string ImageSource => LoginClaimValue("picture");
        public string Id => LoginClaimValue("https://raldato.com/userId");
        public string CustomerId => LoginClaimValue("https://raldato.com/customerId");
        public string AccessToken => _tokenVault.AccessToken;
        public string RefreshToken => _tokenVault.RefreshToken;
        public string IdToken => _tokenVault.IdToken;


        public async Task<bool> TryLoggedInAsync(bool forceRefresh = false)
        {
            return await _auth0Client.TryLoggedInAsync(this, forceRefresh);
        }

        private string LoginClaimValue(string name) => _tokenVault.GetIdentityClaimValue(name);
    }
}
