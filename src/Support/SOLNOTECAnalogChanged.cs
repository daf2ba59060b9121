namespace SOLNOTEC.Support
{
    /// <summary>
    /// Called with the new level each time a SOLNOTECAnalog changes.
    /// </summary>
    public delegate void SOLNOTECAnalogChanged(ushort analog);
}
