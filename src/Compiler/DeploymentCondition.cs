namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    /// <summary>
    /// Describes the conditions that can qualify a deployment action to be performed or not performed.
    /// </summary>
    public enum DeploymentCondition
    {
        /// <summary>
        /// Never deployed.
        /// </summary>
        Never,
        /// <summary>
        /// Always deployed.
        /// </summary>
        Always,
        /// <summary>
        /// Deployed if built app is built.
        /// </summary>
        IfBuiltApp,
        /// <summary>
        /// Deployed if the project both the project and the target support the editor, and the deployable item has the editor flag set.
        /// </summary>
        IfEditor
    }
}
