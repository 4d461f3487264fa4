/*
 * Strips every XObject entry from the page resources of a PDF, on all pages or on one, and writes
 * the result to another path. The whole input is read into memory and rewritten through a
 * PdfStamper into a MemoryStream, so the save path may equal the source path. Success is reported
 * as an empty string and failure as the exception message instead of throwing; ToInt32 turns the
 * loosely typed page argument into the page selector.
 */
using iTextSharp.text.pdf;

namespace BravaRex
{
    public class PdfUtils
    {
        /// <summary>
        /// Удаление всех картинок с Pdf-документа/
        /// </summary>
        /// <param name="FileName"> Из какого файла удалять картинки</param>
        /// <param name="FileNameSave">В какой файл сохранить удаление с заданным FileName</param>
        /// <param name="PageIndexObj"> Если 0, то со всех страниц удалить картинки, иначе - с конкретной страницы</param>
        /// <returns>Если пусто, то ошибок нет</returns>
        public static string RemoveImagesFromPage(string FileName, string FileNameSave, object PageIndexObj)
        {
            try
            {
                // Examples: null or unparsable text gives -1 and false gives 0, both meaning all
                // pages; true gives 1, the first page.
                int PageIndex = ToInt32(PageIndexObj);

                byte[] bytes = File.ReadAllBytes(FileName);

                MemoryStream outStream = new();
                PdfReader reader = new(bytes);
                PdfStamper stamper = new(reader, outStream);

                if (PageIndex <= 0)
                {
                    for (int page = 1; page <= reader.NumberOfPages; page++)
                    {
                        PdfDictionary pageDictionary = reader.GetPageN(page);
                        if (pageDictionary == null)
                        {
                            continue;
                        }

                        // Pages without resources or without an XObject dictionary are skipped
                        // rather than treated as errors.
                        PdfDictionary resources = pageDictionary.GetAsDict(PdfName.Resources);
                        if (resources == null)
                        {
                            continue;
                        }

                        PdfDictionary xobjects = resources.GetAsDict(PdfName.Xobject);
                        if (xobjects == null)
                        {
                            continue;
                        }

                        // Keys are copied to an array first because removing entries while
                        // enumerating the live key collection would break the loop; form XObjects
                        // are removed along with images.
                        foreach (PdfName item in xobjects.Keys.ToArray())
                        {
                            xobjects.Remove(item);
                        }
                    }
                }
                else
                {
                    // An index past the last page is clamped, e.g. 10 on a three-page file targets
                    // page 3.
                    if (PageIndex > reader.NumberOfPages)
                    {
                        PageIndex = reader.NumberOfPages;
                    }

                    PdfDictionary pageDictionary = reader.GetPageN(PageIndex);
                    if (pageDictionary != null)
                    {
                        PdfDictionary resources = pageDictionary.GetAsDict(PdfName.Resources);
                        if (resources != null)
                        {
                            PdfDictionary xobjects = resources.GetAsDict(PdfName.Xobject);
                            if (xobjects != null)
                            {
                                foreach (PdfName item in xobjects.Keys.ToArray())
                                {
                                    xobjects.Remove(item);
                                }
                            }
                        }
                    }
                }


                // The stamper is disposed first because closing it is what writes the modified
                // document into outStream.
                stamper.Dispose();
                reader.Dispose();

                // File.Delete does not throw when the file is absent, so a new target path works.
                File.Delete(FileNameSave);
                File.WriteAllBytes(FileNameSave, outStream.ToArray());
                outStream.Dispose();

                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// Преобразование значения в int, если не удачное, то -1
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        static int ToInt32(object value)
        {
            if (value == null)
            {
                return -1;
            }

            // Booleans format as "True" or "False", so the lowercase comparison maps them to 1 and
            // 0 before parsing.
            string str = $"{value}";

            if (str.ToLower() == "false")
            {
                value = "0";
            }

            if (str.ToLower() == "true")
            {
                value = "1";
            }

            Int32 x;
            // Anything TryParse rejects, such as "2.5" or an empty string, yields -1.
            if (!Int32.TryParse(value.ToString(), out x))
            {
                return -1;
            }
            return x;
        }

    }
}
