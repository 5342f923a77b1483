/*
 * Carries only Ver, which defaults to 0.
 */
namespace Model;

public class SyncGetUserRequest
{
    public int Ver { get; set; }
}
