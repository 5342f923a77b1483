/*
 * Holds three string properties, with no logic or validation.
 */
namespace Model
{
	public class UploadOKDto
	{
        public string fnames { get; set; }
        public string fullname { get; set; }
        public string affixguid { get; set; }

    }
}
