/*
 * Looks up a party by INN through the Dadata suggestion client and flattens the first suggestion
 * into string properties. FindByInn blocks on the asynchronous request and passes the party data
 * to Parse. Parse picks a name variant, assembles region, city and street lines, splits a person's
 * name (the management name for LEGAL parties, name.full otherwise), and maps type and state to
 * fixed labels. ToUpperChar normalises the capitalisation of the composed texts. Parse returns
 * null instead of throwing when an expected nested object is missing, while request failures in
 * FindByInn propagate.
 */
using Dadata.Model;

namespace BravaRex
{
    public class ResultParty
    {
        #region Property...

        /// <summary>
        /// Set only when opf and its short name are present; otherwise it stays null.
        /// </summary>
        public string Forma_sobstvennosti { get; set; }
        public string Organizatsiya { get; set; }
        public string FullName { get; set; }
        public string INN { get; set; }
        public string KPP { get; set; }
        //
        public string OGRN { get; set; }
        /// <summary>
        /// Formatted as dd.MM.yyyy, or empty when the date is absent.
        /// </summary>
        public string OGRN_DATE { get; set; }
        public string Osnovnoy_indeks { get; set; }
        public string Osnovnoy_adres_oblast { get; set; }
        public string Osnovnoy_adres_gorod { get; set; }
        public string Osnovnoy_adres_gorod_name { get; set; }
        public string Osnovnoy_adres_ul { get; set; }
        //
        public string Familiya { get; set; }
        public string Imya_Otchestvo { get; set; }
        /// <summary>
        /// Filled only for LEGAL parties; it stays null for the others.
        /// </summary>
        public string Dolzhnost { get; set; }
        //
        public string Tip_subyekta { get; set; }
        public string Status { get; set; }
        public string Opisaniye { get; set; }

        #endregion

        #region Методы...

        /// <summary>
        /// Адрес сервиса подсказок Dadata; null - адрес по умолчанию клиента
        /// </summary>
        public static string DadataUrl { get; set; } = null;

        /// <summary>
        /// Поиск организации или ИП по ИНН через Dadata: реквизиты первой найденной записи или
        /// null, если ничего не найдено. Ошибка запроса выбрасывается.
        /// </summary>
        public static ResultParty FindByInn(string token, string inn)
        {
            var client = new Dadata.SuggestClientAsync(token, DadataUrl);
            // Blocks the calling thread until the request completes and rethrows the original
            // exception rather than an AggregateException.
            var response = client.FindParty(inn).GetAwaiter().GetResult();
            // An empty suggestion list gives null, and FindByInn then returns null without calling
            // Parse.
            var party = response.suggestions.FirstOrDefault();
            return party == null ? null : Parse(party.data);
        }

        /// <summary>
        /// Any exception, for example from a missing address, management or state object, is
        /// swallowed and yields null, so callers must check the result.
        /// </summary>
        internal static ResultParty Parse(Party data)
        {
            try
            {
                ResultParty result = new();

                string code = data.ogrn;
                result.FullName = data.name.short_with_opf ?? "";
                if (data.name.short_with_opf != null
                    && data.name.short_with_opf.Contains("\""))
                {
                    // For a short_with_opf shaped like OPF "NAME", taking the substring from the
                    // first quote keeps "NAME" with its quotes and drops the form prefix.
                    result.Organizatsiya = data.name.short_with_opf.Substring(data.name.short_with_opf.IndexOf("\""));
                }
                else if (data.name.@short != null)
                {
                    result.Organizatsiya = data.name.@short;
                }
                else
                {
                    result.Organizatsiya = data.name.full;
                }

                if (data.opf != null
                    && data.opf.@short != null)
                {
                    result.Forma_sobstvennosti = data.opf.@short;
                }

                result.INN = data.inn;
                result.KPP = data.kpp;
                //
                result.OGRN = data.ogrn;
                result.OGRN_DATE = data.ogrn_date?.ToString("dd.MM.yyyy") ?? "";
                // A party without address data throws here, and Parse returns null.
                result.Osnovnoy_indeks = data.address.data.postal_code;
                //
                #region Улица дом и т.п
                Address address = data.address.data;
                //
                string nameoblast = "";
                string namecity = "";
                string namegorod = "";
                string namestreet = "";

                if (address.region != null)
                {
                    // When present, the full type is prefixed with a space, e.g. region_type_full
                    // "область" and region "X" give "область X", later "Область X".
                    nameoblast = (address.region_type_full != null ? address.region_type_full + " " : "") + address.region;
                }

                // namegorod keeps the bare locality name, while namecity carries its type prefix.
                namegorod = address.city ?? "";
                if (address.city != null)
                {
                    namecity = (address.city_type_full != null ? address.city_type_full + " " : "") + address.city;
                }

                if (address.settlement != null)
                {
                    // A settlement stands in for the city only when there is no city; otherwise it
                    // becomes the first part of the street line.
                    if (namecity.Length == 0)
                    {
                        namegorod = address.settlement;
                        namecity = (address.settlement_type_full != null ? address.settlement_type_full + " " : "") + address.settlement;
                    }
                    else
                    {
                        namestreet = (address.settlement_type_full != null ? address.settlement_type_full + " " : "") + address.settlement;
                    }
                }

                if (address.street != null)
                {
                    // Each address part after the first is joined with ", ", e.g. street "улица A"
                    // and house "дом 5" give "улица A, дом 5", which ToUpperChar turns into "Улица
                    // A, Дом 5".
                    if (namestreet.Length > 0)
                    {
                        namestreet += ", ";
                    }

                    namestreet += (address.street_type_full != null ? address.street_type_full + " " : "") + address.street;
                }

                if (address.house != null)
                {
                    if (namestreet.Length > 0)
                    {
                        namestreet += ", ";
                    }

                    namestreet += (address.house_type_full != null ? address.house_type_full + " " : "") + address.house;
                }

                if (address.block != null)
                {
                    if (namestreet.Length > 0)
                    {
                        namestreet += ", ";
                    }

                    namestreet += (address.block_type_full != null ? address.block_type_full + " " : "") + address.block;
                }

                if (address.flat != null)
                {
                    if (namestreet.Length > 0)
                    {
                        namestreet += ", ";
                    }

                    namestreet += (address.flat_type_full != null ? address.flat_type_full + " " : "") + address.flat;
                }

                //
                result.Osnovnoy_adres_oblast = ToUpperChar(nameoblast);
                result.Osnovnoy_adres_gorod = ToUpperChar(namecity);
                result.Osnovnoy_adres_gorod_name = ToUpperChar(namegorod);
                result.Osnovnoy_adres_ul = ToUpperChar(namestreet);
                #endregion
                //
                if (data.type == PartyType.LEGAL)
                {
                    // For LEGAL parties management must be present, or this access throws and
                    // Parse returns null; an empty or missing post falls back to the default
                    // title.
                    if (data.management.post != null
                        && data.management.post.Length > 0)
                    {
                        result.Dolzhnost = data.management.post;
                    }
                    else
                    {
                        result.Dolzhnost = "Руководитель";
                    }

                    // With onlyfirst, only the first word keeps a capital, e.g. "ГЕНЕРАЛЬНЫЙ
                    // ДИРЕКТОР" becomes "Генеральный директор".
                    result.Dolzhnost = ToUpperChar(result.Dolzhnost, true);
                }

                string fullName = "";
                if (data.type == PartyType.LEGAL)
                {
                    fullName = data.management.name;
                }
                else
                {
                    fullName = data.name.full;
                }

                // Split always yields at least one element, so FIO[0] exists, and words beyond the
                // third are ignored; a null name throws and Parse returns null. Example: "AAA BBB
                // CCC" gives Familiya "Aaa" and Imya_Otchestvo "Bbb Ccc", and with two words the
                // trailing space is trimmed to "Bbb".
                string[] FIO = fullName.Split(' ');
                //
                string Familiya = FIO[0];
                string Imya = FIO.Length >= 2 ? FIO[1] : "";
                string Otchestvo = FIO.Length >= 3 ? FIO[2] : "";
                //
                Familiya = ToUpperChar(Familiya);
                Imya = ToUpperChar(Imya);
                Otchestvo = ToUpperChar(Otchestvo);
                result.Familiya = Familiya;
                result.Imya_Otchestvo = (Imya + " " + Otchestvo).Trim();

                // Any type other than LEGAL gets the second label.
                result.Tip_subyekta = data.type == PartyType.LEGAL ? "Юридическое лицо" : "ИП";
                // Null okved values concatenate as empty text, leaving the surrounding words in
                // place.
                result.Opisaniye = "код " + data.okved + " по справочнику " + data.okved_type + " года";

                // Statuses without a branch here fall to the unknown label; a missing state object
                // throws, and Parse returns null.
                if (data.state.status == PartyStatus.ACTIVE)
                    result.Status = "Действующая";
                else if (data.state.status == PartyStatus.LIQUIDATING)
                    result.Status = "Ликвидируется";
                else if (data.state.status == PartyStatus.LIQUIDATED)
                    result.Status = "Ликвидирована";
                else if (data.state.status == PartyStatus.REORGANIZING)
                    result.Status = "В процессе присоединения к другому юрлицу, с последующей ликвидацией";
                else
                    result.Status = "Неизвестно";

                return result;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Форматированное правило
        /// </summary>
        /// <param name="text"></param>
        /// <param name="onlyfirst"></param>
        /// <returns></returns>
        private static string ToUpperChar(string text, bool onlyfirst = false)
        {
            // Capitalises the first letter of each space-separated word and lowercases the rest;
            // empty pieces are skipped, so runs of spaces collapse to one. With onlyfirst, words
            // after the first also start lowercase.
            try
            {
                bool firsttext = true;
                System.Text.StringBuilder resultstring = new();
                foreach (var t in text.Split(' '))
                {
                    // A failure on one word drops only that word.
                    try
                    {
                        if (t.Length == 0)
                        {
                            continue;
                        }

                        string word = t[0].ToString().ToUpper();

                        if (!firsttext
                            && onlyfirst)
                        {
                            word = t[0].ToString().ToLower();
                        }

                        if (text.Length > 1)
                        {
                            word += t.Substring(1).ToLower();
                        }

                        if (resultstring.Length > 0)
                        {
                            resultstring.Append(' ');
                        }

                        resultstring.Append(word);
                        //
                        firsttext = false;
                    }
                    catch
                    {
                    }
                }

                return resultstring.ToString().Trim();
            }
            catch
            {
            }

            // Reached when text is null, because Split throws, so null is returned unchanged.
            return text;
        }

        #endregion
    }
}
