// Stand-in for OfficeSuite.MSConnect.Contracts' SingleSignInfo: a signed-in account and its access token.
namespace OfficeSuite.MSConnect.Contracts
{
    /// <summary>
    /// The account a user signed in with, and the token that proves it.
    /// </summary>
    public class SingleSignInfo
    {
        /// <summary>
        /// Creates the sign-in of <paramref name="accountId"/> with its <paramref name="token"/>.
        /// </summary>
        public SingleSignInfo(string accountId, string token)
        {
            AccountId = accountId;
            Token = token;
        }

        /// <summary>
        /// The account's id.
        /// </summary>
        public string AccountId { get; }

        /// <summary>
        /// The account's access token, in clear.
        /// </summary>
        public string Token { get; }
    }
}
