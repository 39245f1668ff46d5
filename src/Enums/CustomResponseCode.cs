namespace CalvaLio.Enums
{
    /// <summary>
    /// Backend codes compared with ServiceResponse.Code.
    /// </summary>
    public static class CustomResponseCode
    {
        public const int Ok = 0;
    }
}
