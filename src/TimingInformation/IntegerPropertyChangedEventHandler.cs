namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>Handles a change of an integer property, with its old and new value.</summary>
    public delegate void IntegerPropertyChangedEventHandler(object sender, IntegerPropertyChangedEventArgs e);
}
