using System;
using System.Windows.Forms;

namespace AvForm
{
    /// <summary>
    /// Fenêtre de base : infobulles, affichage en fenêtre possédée
    /// </summary>
    public class VForm : Form
    {
        protected ToolTip vToolTip = new ToolTip();

        /// <summary>
        /// Déclenché quand la fenêtre possédée est fermée et que sa propriétaire est de nouveau active
        /// </summary>
        public event EventHandler ApresParentReactive;

        public VForm()
        {
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Affiche la fenêtre, possédée par owner, sans bloquer
        /// </summary>
        public void ShowOwned(Form owner)
        {
            Owner = owner;
            if (owner != null)
                StartPosition = FormStartPosition.CenterParent;
            Show(owner);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            var owner = Owner;
            if (owner != null && !owner.IsDisposed)
            {
                owner.Activate();
                ApresParentReactive?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                vToolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
