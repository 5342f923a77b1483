/*
 * Request type with no members; binding any body to it keeps nothing.
 */
namespace Model;

public class AddReportElemDto
{
    #region



    #endregion
}
