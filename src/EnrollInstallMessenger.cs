namespace Wave.Preboot
{
    /// <summary>
    /// Enrollment status the wizard's worker thread writes under a lock on this object and the UI
    /// thread copies onto the status page controls.
    /// </summary>
    class EnrollInstallMessenger
    {
        public bool errorPicVisible;
        public bool enrollInstallLabelVisible;
        public int progressBarStep;
        public string label10Text;
        public string enrollInstallLabelText;
    }
}
