namespace Model;

public class DelDataDto
{
    #region

    #endregion
}
