/*
 * Holds an access token string together with an account id.
 */
namespace Boxit2.Responses
{
    public class Token
    {
        public string access_token;
        public string account_id;
    }
}
