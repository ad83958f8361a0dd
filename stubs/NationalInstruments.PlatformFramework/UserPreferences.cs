// Stands in for the host shell's user-preference pages (NationalInstruments.Shell): the providers it imports
// through [ExportUserPreferences] and lists by weight, and the page a provider creates, whose commit or reset
// the shell calls on OK or Reset and whose result tells what the change needs.
using System;
using System.ComponentModel.Composition;
using NationalInstruments.Composition;
using NationalInstruments.Core;

namespace NationalInstruments.Shell
{
    public enum UserPreferencesChangeResults
    {
        None,
        NoChanges,
        NoRestart,
        ApplyComplete
    }

    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ExportUserPreferencesAttribute : ExportAttribute
    {
        public ExportUserPreferencesAttribute()
            : base(typeof(UserPreferencesProvider))
        {
        }

        /// <summary>Orders the page among the preference pages, lightest first.</summary>
        public double Weight { get; set; }
    }

    public abstract class UserPreferencesProvider
    {
        [Import]
        public ICompositionHost Host { get; set; }

        public abstract string PreferencesPageName { get; }

        public abstract UserPreferencesPage CreatePage();
    }

    public abstract class UserPreferencesPage
    {
        public abstract PlatformVisual Visual { get; }

        public virtual bool OkButtonIsEnabled => true;

        public abstract UserPreferencesChangeResults CommitChanges();

        public virtual void CancelChanges()
        {
        }

        public abstract UserPreferencesChangeResults NotifyResetDefaultValues();
    }
}
