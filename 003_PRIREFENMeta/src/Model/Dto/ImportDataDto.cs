namespace Model;

public class ImportDataDto
{

}
