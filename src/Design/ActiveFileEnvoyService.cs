using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Makes its envoy the active file of its model definition type: the envoy is marked IsActive (the
    /// one it replaces no longer is) and the ActiveFileManager announces it. Bound as soon as the envoy
    /// appears, it makes active an envoy saved as active, or the first of its type in a project that
    /// has none active.
    /// </summary>
    public class ActiveFileEnvoyService : EnvoyService
    {
        public void MakeActive()
        {
            var activeFileManager = AssociatedEnvoy.Host.GetActiveFileManager();
            var modelDefinitionType = AssociatedEnvoy.ModelDefinitionType;
            var previousEnvoy = activeFileManager.GetActiveFileEnvoy(modelDefinitionType);
            if (previousEnvoy != null && previousEnvoy != AssociatedEnvoy)
            {
                IsActiveAttachedProperty.SetIsActive(previousEnvoy, false);
            }
            IsActiveAttachedProperty.SetIsActive(AssociatedEnvoy, true);
            activeFileManager.SetActiveFileEnvoy(modelDefinitionType, AssociatedEnvoy);
        }

        protected override void OnAttached(Envoy associatedEnvoy)
        {
            base.OnAttached(associatedEnvoy);
            var activeEnvoy = associatedEnvoy.Host.GetActiveFileManager().GetActiveFileEnvoy(associatedEnvoy.ModelDefinitionType);
            if (IsActiveAttachedProperty.GetIsActive(associatedEnvoy) || activeEnvoy == null || activeEnvoy.Project != associatedEnvoy.Project)
            {
                MakeActive();
            }
        }
    }
}
