/*
 * Adds no members; every property comes from ResourceIsPermitDto.
 */
namespace Model;

public class FetchAppNAVListDto : ResourceIsPermitDto
{
}
