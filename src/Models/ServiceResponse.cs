using System.Dynamic;
using CalvaLio.CustomClasses;

namespace CalvaLio.Models
{
    /// <summary>
    /// What a service call returns. Code starts as InternalServerError, so a call that gets no
    /// answer never looks like success (0).
    /// </summary>
    public class ServiceResponse
    {
        public int Code { get; set; } = (int)ResponseStatus.InternalServerError;
        public int Id { get; set; }
        public dynamic Content { get; set; } = new ExpandoObject();
        public string CustomMessage { get; set; }

        public string GetMessage()
        {
            return CustomMessage ?? Utility.Translate("Code" + Code) ?? Utility.Translate("TechnicalProblemOccured");
        }
    }
}
