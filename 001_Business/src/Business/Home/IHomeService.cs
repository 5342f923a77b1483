/*
 * The contract for sign-in, which is asynchronous, and for registration.
 */
using Model;

namespace Business.Home
{
    public interface IHomeService
    {
        Task<Result> LoginAsync(LoginDto dto);
        Result Register(RegisterDto dto);
    }
}
