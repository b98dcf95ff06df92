using iTextSharp.text;
using iTextSharp.text.pdf;
using WelreNix.Domain.Properties;
using System;
using System.IO;

namespace LanreTor.Domain.Service
{
    public class PdfGenerator
    {
        public string TextToPdf(string text)
        {
            string response;

            // Generate document A4
            var document = new Document(PageSize.A4, 5, 5, 15, 15);
            // Get the path of the export folder
            string directoryExport = Settings.Default.directoryExport;

            // Create folder export
            try
            {
                Directory.CreateDirectory(directoryExport);
                PdfWriter.GetInstance(document, new FileStream(directoryExport + @"\report.pdf", FileMode.Create));

                // Abre o documento
                document.Open();
                // Insere o conteúdo do texto no objeto Document
                document.Add(new Paragraph(text));

                response = "Arquivo gerado com sucesso!";

                // Fecha document
                document.Close();
            }
            catch(DocumentException de)
            {
                response = de.Message;
            }
            catch (IOException ioe)
            {
                response = ioe.Message;
            }
            catch (Exception e)
            {
                response = e.Message;
            }

            return response;
        }
    }
}
