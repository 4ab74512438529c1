namespace NamazVaktiApp.Core.Models.Old
{
    /// <summary>Daily times of the former API; kept only as the type of the old cache fields.</summary>
    public class TimeApiResponse
    {
    }
}
