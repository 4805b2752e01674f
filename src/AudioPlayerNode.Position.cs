// The other half of the partial AudioPlayerNode: the "Set Position" flow moves the playing audio to the "Position" input (seconds).
public partial class AudioPlayerNode
{
    private void SetPosition()
    {
        GetAudioData()?.ChangeTime(m_PositionFloatIn.GetFloat());
    }
}
