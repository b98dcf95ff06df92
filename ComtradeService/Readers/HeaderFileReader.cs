/*
 * Reads header text by appending every line from the base reader's Lines to Header.Text, with no
 * separator between them.
 */
using Models = ComtradeService.Models;

namespace ComtradeService.Readers
{
    public class HeaderFileReader : BaseTextFileReader
    {
        public Models.Header Header;

        public HeaderFileReader(Models.Header header)
        {
            Header = header;
        }

        protected override void Populate()
        {
            foreach (string line in Lines)
                Header.Text += line;
        }

    }
}
