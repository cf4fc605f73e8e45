/*
 * Settings class whose constructor and handlers for the setting-changing and settings-saving
 * events have empty bodies.
 */
using System.Diagnostics.CodeAnalysis;
using System.Configuration;

namespace SymeRex.Properties {
    internal sealed class Settings {
    
        public Settings() {
        }
        
        private void SettingChangingEventHandler(object sender, System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e) {
        }
    }
}
