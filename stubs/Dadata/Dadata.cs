// Stand-in for the Dadata client package (not served by any package registry): the client's
// find-party-by-id call and the Dadata.Model types that its callers read. The call is a real HTTP
// POST of {"query": ...} to <base URL>/findById/party with "Authorization: Token <token>".
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Dadata.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dadata
{
    public class SuggestClientAsync
    {
        public const string DefaultBaseUrl = "https://suggestions.dadata.ru/suggestions/api/4_1/rs";
        private static readonly HttpClient http = new HttpClient();
        private readonly string token;
        private readonly string baseUrl;

        public SuggestClientAsync(string token, string baseUrl = null)
        {
            this.token = token;
            this.baseUrl = (baseUrl ?? DefaultBaseUrl).TrimEnd('/');
        }

        /// <summary>Parties with this INN or OGRN; an HTTP error throws.</summary>
        public async Task<SuggestResponse<Party>> FindParty(string query)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/findById/party")
            {
                Content = new StringContent(JsonConvert.SerializeObject(new { query }), Encoding.UTF8, "application/json"),
            };
            request.Headers.TryAddWithoutValidation("Authorization", "Token " + token);
            request.Headers.TryAddWithoutValidation("Accept", "application/json");
            using (var response = await http.SendAsync(request).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<SuggestResponse<Party>>(json, new StringEnumConverter(), new MillisecondsDateConverter());
            }
        }

        /// <summary>Dadata gives dates as milliseconds since 1970.</summary>
        private class MillisecondsDateConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(DateTime?) || objectType == typeof(DateTime);
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
                reader.Value == null ? (DateTime?)null : DateTimeOffset.FromUnixTimeMilliseconds(Convert.ToInt64(reader.Value)).UtcDateTime;
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
                writer.WriteValue(new DateTimeOffset((DateTime)value).ToUnixTimeMilliseconds());
        }
    }
}

namespace Dadata.Model
{
    public class SuggestResponse<T>
    {
        public List<Suggestion<T>> suggestions { get; set; } = new List<Suggestion<T>>();
    }

    public class Suggestion<T>
    {
        public string value { get; set; }
        public string unrestricted_value { get; set; }
        public T data { get; set; }
    }

    public enum PartyType { LEGAL, INDIVIDUAL }

    public enum PartyStatus { ACTIVE, LIQUIDATING, LIQUIDATED, BANKRUPT, REORGANIZING }

    public class Party
    {
        public string inn { get; set; }
        public string kpp { get; set; }
        public string ogrn { get; set; }
        public DateTime? ogrn_date { get; set; }
        public string okved { get; set; }
        public string okved_type { get; set; }
        public PartyType type { get; set; }
        public PartyName name { get; set; }
        public PartyOpf opf { get; set; }
        public PartyManagement management { get; set; }
        public PartyState state { get; set; }
        public Suggestion<Address> address { get; set; }
    }

    public class PartyName
    {
        public string full_with_opf { get; set; }
        public string short_with_opf { get; set; }
        public string full { get; set; }
        public string @short { get; set; }
    }

    public class PartyOpf
    {
        public string code { get; set; }
        public string full { get; set; }
        public string @short { get; set; }
    }

    public class PartyManagement
    {
        public string name { get; set; }
        public string post { get; set; }
    }

    public class PartyState
    {
        public PartyStatus status { get; set; }
    }

    public class Address
    {
        public string postal_code { get; set; }
        public string region { get; set; }
        public string region_type_full { get; set; }
        public string city { get; set; }
        public string city_type_full { get; set; }
        public string settlement { get; set; }
        public string settlement_type_full { get; set; }
        public string street { get; set; }
        public string street_type_full { get; set; }
        public string house { get; set; }
        public string house_type_full { get; set; }
        public string block { get; set; }
        public string block_type_full { get; set; }
        public string flat { get; set; }
        public string flat_type_full { get; set; }
    }
}
