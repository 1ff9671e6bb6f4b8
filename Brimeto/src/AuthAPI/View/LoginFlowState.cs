namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Internal flow state for Activation dialog. Keeps UI state explicit and prevents turning into a wizard.
    /// </summary>
    public enum LoginFlowState
    {
        /// <summary>In progress (e.g. StartActivation, ValidateToken)</summary>
        Processing,
        /// <summary>Initial state: collect email</summary>
        Email,
        /// <summary>Token is being required: show token input</summary>
        Token,
        /// <summary>Activation done: close dialog</summary>
        Finished
    }
}
