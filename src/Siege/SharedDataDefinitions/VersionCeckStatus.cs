namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Answer of the version check; the server may send it by name.
    /// </summary>
    public enum VersionCeckStatus
    {
        OKAY,
        CAN_UPDATE,
        MUST_UPDATE,
        PASSCODE_FAIL,
        VERSION_AHEAD,
        ERROR_CONFIG_STRINGS,
        ERROR_CLIENT_STRING
    }
}
