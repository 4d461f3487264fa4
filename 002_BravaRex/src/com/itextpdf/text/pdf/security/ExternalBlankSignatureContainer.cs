using System.IO;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;

namespace com.itextpdf.text.pdf.security {
	/**
	* Blank Signature container that doesn't extend the ExternalSignatureContainer.
	*/
    public class ExternalBlankSignatureContainer : IExternalSignatureContainer {

		private PdfDictionary sigDic;
		/// <summary>
		/// The dictionary is kept by reference, so changes made after construction are still copied
		/// in ModifySigningDictionary.
		/// </summary>
		public ExternalBlankSignatureContainer(PdfDictionary sigDic) {
			this.sigDic = sigDic;
		}

        public ExternalBlankSignatureContainer(PdfName filter, PdfName subFilter) {
            sigDic = new PdfDictionary();
            sigDic.Put(PdfName.Filter, filter);
            sigDic.Put(PdfName.Subfilter, subFilter);
        }

        /// <summary>
        /// Returns zero bytes so the reserved signature space stays empty for a later signing step.
        /// </summary>
        public virtual byte[] Sign(Stream data) {
            // Нам не нужно реально подписывать данные пользователя, поскольку мы просто добавляем пространство для подписи
            // Возвращаем пустой массив байтов
            return new byte[0];
        }

        public virtual void ModifySigningDictionary(PdfDictionary signDic) {
            // Merge overwrites any keys already in signDic, such as Filter and SubFilter.
            signDic.Merge(sigDic);
        }
	}
}
