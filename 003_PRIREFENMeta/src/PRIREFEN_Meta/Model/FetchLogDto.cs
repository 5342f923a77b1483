namespace Model;

public class FetchLogDto
{
    #region

    #endregion
}
