/*
 * Status codes used for ServiceResponse.Code; 500 is the starting value of that code.
 */
namespace CalvaLio.Models
{
    public enum ResponseStatus
    {
        OK = 0,
        InternalServerError = 500
    }
}
