// Stand-in for the configuration service (GraphQL over HTTP), which can't be had here. It answers
// the program's three queries by operation name from config.json, for the user and customer named
// in the bearer access token, and answers "Unauthorized" without a valid token.
using System.IdentityModel.Tokens.Jwt;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace StandInServices
{
    /// <summary>
    /// POST /graphql with {query, operationName, variables}. The whole entry from config.json is
    /// the answer; the query's selection is not applied.
    /// </summary>
    internal sealed class ConfigurationService(DataFiles data, SignInAuthority authority)
    {
        private static readonly Regex OperationName = new(@"\b(?:query|mutation)\s+([_A-Za-z][_0-9A-Za-z]*)");

        public Answer Answer(string body, string? bearer)
        {
            JObject request;
            try
            {
                request = DataFiles.Parse(body);
            }
            catch (Exception e)
            {
                return Errors(400, "Invalid request body: " + e.Message);
            }

            var token = authority.Validate(bearer);
            if (token == null)
            {
                return Errors(200, "Unauthorized");
            }

            var operation = (string?)request["operationName"] ?? NameIn((string?)request["query"]);
            var users = data.Users;
            var config = data.Config;
            var userId = Claim(token, (string?)users["userIdClaim"]);
            var customerId = Claim(token, (string?)users["customerIdClaim"]);

            (string Field, JToken? Value) result = operation switch
            {
                "GetGlobalConfig" => ("getGlobalConfig", config["global"]),
                "GetCustomerSelfConfig" => ("getCustomerSelfConfig", customerId == null ? null : config["customers"]?[customerId]),
                "GetUserSelfConfig" => ("getUserSelfConfig", userId == null ? null : config["users"]?[userId]),
                _ => ("", null)
            };

            if (result.Field.Length == 0)
            {
                return Errors(200, $"Unknown operation '{operation}'.");
            }

            return StandInServices.Answer.Json(new JObject
            {
                ["data"] = new JObject { [result.Field] = result.Value ?? JValue.CreateNull() }
            });
        }

        private static string? NameIn(string? query) => query == null ? null : OperationName.Match(query) is { Success: true } m ? m.Groups[1].Value : null;

        private static string? Claim(JwtSecurityToken token, string? name) =>
            name == null ? null : token.Claims.FirstOrDefault(c => c.Type == name)?.Value;

        private static Answer Errors(int status, string message) =>
            StandInServices.Answer.Json(new JObject { ["errors"] = new JArray(new JObject { ["message"] = message }) }, status);
    }
}
