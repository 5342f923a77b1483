/*
 * Request type with no members; a bound body leaves it empty.
 */
namespace Model;

public class FetchDicTreeListDto
{
    #region

    #endregion
}
