namespace Model;

public class ImportDataOKDto
{

}
