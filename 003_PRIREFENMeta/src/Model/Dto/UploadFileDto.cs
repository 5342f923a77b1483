/*
 * Holds four string properties with no validation; piece total and index are text, not numbers.
 */
namespace Model
{
	public class UploadFileDto
	{
        public string piecetotal { get; set; }
        public string pieceindex { get; set; }
        public string affixguid { get; set; }
        public string filename { get; set; }
    }
}
