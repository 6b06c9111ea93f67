namespace Scanner.Data
{
    /// <summary>
    /// The item the scanner's slide loader moves: a carrier of slides.
    /// </summary>
    public class SlideCarrier
    {
    }
}
