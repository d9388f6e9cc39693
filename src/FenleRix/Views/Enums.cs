namespace FenleRix.Views
{
    public enum ModalTypes
    {
        None,
        RestoreDefaultsPrompt,
        SoftwareUpdateComplete,
        PromptRestartUI,
        AddDevice,
        Help
    }

    /// <summary>
    /// The buttons of a modal; Option2 is Yes.
    /// </summary>
    public enum ButtonTypes
    {
        Option1,
        Option2
    }

    public enum UpdateTypes
    {
        None,
        VideoDownload,
        ManualUpdateVideo
    }
}
