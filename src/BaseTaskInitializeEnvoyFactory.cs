using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document
{
    /// <summary>
    /// This factory is used to create the <see cref="TaskInitializeEnvoy"/>
    /// </summary>
    public abstract class BaseTaskInitializeEnvoyFactory : EnvoyServiceFactory
    {
        /// <summary>
        /// Gets or sets the available driver factories.
        /// </summary>
        [ImportMany]
        public IEnumerable<Lazy<IDriverFactory, IDriverFactoryInformation>> DriverFactories { get; set; }

        /// <summary>
        /// Gets the driver name of the first driver factory whose instrument name matches <see cref="InstrumentName"/>.
        /// </summary>
        private string DefaultDriverName => DriverFactories.FirstOrDefault(factory => factory.Metadata.InstrumentName.Equals(InstrumentName))?.Metadata.DriverName;
        
        /// <summary>
        /// Gets the model definition type of the <see cref="BindsToModelDefinitionTypeAttribute"/> assigned to the envoy factory.
        /// </summary>
        private string InstrumentName => 
            ((BindsToModelDefinitionTypeAttribute)GetType().GetCustomAttributes(typeof(BindsToModelDefinitionTypeAttribute), true).FirstOrDefault()).BindsToModelDefinitionType;

        /// <inheritdoc/>
        protected override EnvoyService CreateService()
        {
            // The driver name is null when no driver factory matches the instrument name.
            return new TaskInitializeEnvoy(DefaultDriverName);
        }
    }
}
