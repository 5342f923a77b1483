namespace Model;

public class DownIMPTLDto
{
    #region

    #endregion
}
