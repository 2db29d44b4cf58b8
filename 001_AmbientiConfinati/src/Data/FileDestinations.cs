namespace AmbientiConfinati.Data
{
    /// <summary>
    /// Where an assessment's photos are read from: Internal is every photo stored with it, i.e.
    /// GetPhotosEval's "all categories" value.
    /// </summary>
    public static class FileDestinations
    {
        public const int Internal = -1;
    }
}
