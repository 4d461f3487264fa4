using com.itextpdf.text.pdf.security;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Xunit;

namespace BravaRex.Tests
{
    public class PdfAndPartyTests
    {
        /// <summary>A PDF of the given pages, each holding one small RGB picture.</summary>
        private static string PdfWithImages(int pages)
        {
            string file = Path.GetTempFileName();
            using (var stream = File.Create(file))
            {
                var document = new Document(PageSize.A5);
                PdfWriter.GetInstance(document, stream);
                document.Open();
                for (int i = 0; i < pages; i++)
                {
                    if (i > 0) document.NewPage();
                    document.Add(new Paragraph("Page " + (i + 1)));
                    document.Add(Image.GetInstance(2, 2, 3, 8, new byte[] { 255, 0, 0, 0, 255, 0, 0, 0, 255, 255, 255, 255 }));
                }
                document.Close();
            }
            return file;
        }

        private static int[] ImagesPerPage(string file)
        {
            var reader = new PdfReader(file);
            var counts = Enumerable.Range(1, reader.NumberOfPages)
                .Select(p => reader.GetPageN(p).GetAsDict(PdfName.Resources)?.GetAsDict(PdfName.Xobject)?.Keys.Count ?? 0).ToArray();
            reader.Close();
            return counts;
        }

        [Fact]
        public void RemoveImagesFromOnePageAllPagesOrTheLast()
        {
            string source = PdfWithImages(2), target = source + ".out.pdf";
            Assert.Equal(new[] { 1, 1 }, ImagesPerPage(source));

            Assert.Equal("", PdfUtils.RemoveImagesFromPage(source, target, 2));
            Assert.Equal(new[] { 1, 0 }, ImagesPerPage(target));
            Assert.Equal("", PdfUtils.RemoveImagesFromPage(source, target, "true"));
            Assert.Equal(new[] { 0, 1 }, ImagesPerPage(target));
            Assert.Equal("", PdfUtils.RemoveImagesFromPage(source, target, 9));
            Assert.Equal(new[] { 1, 0 }, ImagesPerPage(target));
            Assert.Equal("", PdfUtils.RemoveImagesFromPage(source, target, "false"));
            Assert.Equal(new[] { 0, 0 }, ImagesPerPage(target));
            Assert.Equal("", PdfUtils.RemoveImagesFromPage(source, target, "not a number"));
            Assert.Equal(new[] { 0, 0 }, ImagesPerPage(target));

            File.WriteAllText(source, "not a pdf");
            Assert.NotEqual("", PdfUtils.RemoveImagesFromPage(source, target, 0));
        }

        [Fact]
        public void BlankSignatureContainerReservesAnEmptySignatureField()
        {
            string source = PdfWithImages(1), target = source + ".signed.pdf";
            using (var output = File.Create(target))
            {
                var reader = new PdfReader(source);
                var stamper = PdfStamper.CreateSignature(reader, output, '\0');
                var appearance = stamper.SignatureAppearance;
                appearance.Layer2Text = "Signature reserved";
                appearance.SetVisibleSignature(new Rectangle(36, 36, 200, 100), 1, "Signature1");
                var container = new ExternalBlankSignatureContainer(PdfName.AdobePpklite, PdfName.AdbePkcs7Detached);
                MakeSignature.SignExternalContainer(appearance, container, 8192);
            }

            var signed = new PdfReader(target);
            var fields = signed.AcroFields;
            Assert.Contains("Signature1", fields.GetSignatureNames());
            var dictionary = fields.GetSignatureDictionary("Signature1");
            Assert.Equal(PdfName.AdbePkcs7Detached, dictionary.GetAsName(PdfName.Subfilter));
            Assert.All(dictionary.GetAsString(PdfName.Contents).GetOriginalBytes(), b => Assert.Equal(0, b));
        }

        [Fact]
        public void CompanyLookupByInnAgainstTheStandIn()
        {
            int port = new Random().Next(20000, 60000);
            var server = DadataServer.Server.Start(port, Path.Combine(AppContext.BaseDirectory, "companies.json"));
            ResultParty.DadataUrl = $"http://127.0.0.1:{port}/suggestions/api/4_1/rs";
            try
            {
                var legal = ResultParty.FindByInn("test-token", "7701234567");
                Assert.Equal(("ООО", "\"РОМАШКА\"", "770101001", "01.01.2003"), (legal.Forma_sobstvennosti, legal.Organizatsiya, legal.KPP, legal.OGRN_DATE));
                Assert.Equal(("Город Москва", "Москва", "Улица Тверская, Дом 1, Квартира 5", "125009"),
                    (legal.Osnovnoy_adres_gorod, legal.Osnovnoy_adres_gorod_name, legal.Osnovnoy_adres_ul, legal.Osnovnoy_indeks));
                Assert.Equal(("Иванов", "Иван Иванович", "Генеральный директор", "Действующая", "Юридическое лицо"),
                    (legal.Familiya, legal.Imya_Otchestvo, legal.Dolzhnost, legal.Status, legal.Tip_subyekta));

                var person = ResultParty.FindByInn("test-token", "500100732259");
                Assert.Equal(("Поселок Лесной", "Лесной", "", "Петров", "Пётр Петрович", "Ликвидирована", "ИП"),
                    (person.Osnovnoy_adres_gorod, person.Osnovnoy_adres_gorod_name, person.Osnovnoy_adres_ul, person.Familiya, person.Imya_Otchestvo, person.Status, person.Tip_subyekta));

                Assert.Null(ResultParty.FindByInn("test-token", "0000000000"));
                Assert.ThrowsAny<HttpRequestException>(() => ResultParty.FindByInn("", "7701234567"));
            }
            finally
            {
                server.Stop();
                ResultParty.DadataUrl = null;
            }
        }
    }
}
