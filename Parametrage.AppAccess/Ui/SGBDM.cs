using RepGestionBase;
using System;
using System.Windows.Forms;

namespace LienSGBDM
{
    /// <summary>
    /// Lien entre les fenêtres et la base
    /// </summary>
    public static class SGBDM
    {
        /// <summary>
        /// Exécute work avec un contexte métier (base et API), puis then sur la fenêtre ;
        /// une erreur est affichée et then n'est pas exécuté
        /// </summary>
        public static void Action(Form form, Action<ContexteMetier> work, Action<Form> then)
        {
            try
            {
                using (var ctx = new ContexteMetier())
                    work(ctx);
            }
            catch (Exception ex)
            {
                logger.ULog.AppLog.Error(ex, "erreur lors de l'opération de {0}", form?.Text);
                MessageBox.Show(form, ex.Message, "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            then?.Invoke(form);
        }
    }
}
