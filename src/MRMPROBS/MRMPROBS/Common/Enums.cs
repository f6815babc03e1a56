/*
 * Shared enumerations of the project. SmoothingMethod and BorderLimit fill the dialog's combo
 * boxes in declaration order, and MsType is set from a spectrum's MS level when the acquisition
 * cycle is read.
 */
namespace Zenronex.Altevio.RalsaBex
{
    public enum ChromatogramKind
    {
        raw,
        processed,
        library,
        aligned
    }

    public enum AnalysisMode
    {
        Default,
        FileView,
        MetaboliteView
    }

    public enum AnalysisFileType
    {
        Sample,
        Standard,
        QC,
        Blank
    }

    /// <summary>
    /// The project file is written with System.Text.Json and no string converter, so enums are
    /// saved as their numbers. Reordering members changes the meaning of saved projects.
    /// </summary>
    public enum SmoothingMethod
    {
        SimpleMovingAverage,
        LinearWeightedMovingAverage,
        SavitzkyGolayFilter,
        BinomialFilter,
        LowessFilter,
        LoessFilter
    }

    public enum BorderLimit
    {
        Fixed,
        Free
    }

    public enum ChromatogramQuantitativeMode
    {
        Height,
        AreaAboveZero,
        AreaAboveBaseline
    }

    public enum ChromatogramEditMode
    {
        Display,
        EditMode
    }

    public enum ChromatogramDisplayLabel
    {
        None
    }

    public enum ChromatogramIntensityMode
    {
        Absolute,
        SignalToNoiseRatio
    }

    public enum MsType
    {
        SCAN,
        SWATH
    }
}
