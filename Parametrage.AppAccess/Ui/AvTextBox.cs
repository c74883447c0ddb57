/*
 * Defines input controls linked to a database table. FileSchema names a table, and SchemaTextBox
 * points to one and to a field. AvRechFile shows a drop-down of a table's rows by label. Setting
 * TableToUse reloads the rows and selects the remembered number again; picking an item updates
 * that number.
 */
using RepGestionBase;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AvTextBox
{
    /// <summary>
    /// Schéma d'une table, auquel se rattachent des zones de saisie
    /// </summary>
    public class FileSchema : Component
    {
        public string Table { get; set; }

        public FileSchema(IContainer container)
        {
            // With a null container, the component is not added to any container.
            container?.Add(this);
        }
    }

    /// <summary>
    /// Zone de saisie d'un champ d'une table
    /// </summary>
    public class SchemaTextBox : TextBox
    {
        public string Champs { get; set; }
        public FileSchema FileSchema { get; set; }
        public bool ForceColor { get; set; }
        public bool SupportTransparency { get; set; }
        public string TextInterieur { get; set; }
    }

    /// <summary>
    /// Choix d'une ligne d'une table (son numéro et son libellé)
    /// </summary>
    public class AvRechFile : UserControl
    {
        public enum table
        {
            profil
        }

        readonly ComboBox _Choix = new ComboBox() { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        readonly List<KeyValuePair<long, string>> _Lignes = new List<KeyValuePair<long, string>>();
        /// <summary>
        /// Null until TableToUse is set; the getter then falls back to profil.
        /// </summary>
        table? _Table;
        long _ChoixNo;

        public Size FormSize { get; set; }
        public string IgnoreRef { get; set; }
        public int MaxLength { get; set; }

        public AvRechFile()
        {
            Controls.Add(_Choix);
            _Choix.SelectedIndexChanged += (s, e) =>
            {
                // SelectedIndex is -1 once the items are cleared or no match is found; the guard
                // keeps the last number.
                if (_Choix.SelectedIndex >= 0)
                    _ChoixNo = _Lignes[_Choix.SelectedIndex].Key;
            };
        }

        /// <summary>
        /// Table dont les lignes sont proposées (lues dans la base)
        /// </summary>
        public table TableToUse
        {
            get { return _Table ?? table.profil; }
            set { _Table = value; Charger(); }
        }

        void Charger()
        {
            // In the designer, nothing is read from the database.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;
            _Lignes.Clear();
            _Choix.Items.Clear();
            // The enum name gives the column and table names, so profil reads no_profil from
            // profil. Rows are sorted by libelle, so combo positions match _Lignes positions.
            using (var ctx = new ContexteMetier())
                ctx.SQLReader("SELECT no_" + TableToUse + ", libelle FROM " + TableToUse + " ORDER BY libelle", data =>
                    _Lignes.Add(new KeyValuePair<long, string>(data.DataReader.GetInt64(0), data.DataReader.GetString(1))));
            foreach (var l in _Lignes)
                _Choix.Items.Add(l.Value);
            // Selects again the number set before this reload, if it is still there.
            ChoixNo = _ChoixNo;
        }

        /// <summary>
        /// Numéro de la ligne choisie
        /// </summary>
        public long ChoixNo
        {
            get { return _ChoixNo; }
            set
            {
                _ChoixNo = value;
                // FindIndex returns -1 when no row matches. For example, ChoixNo = 7 before
                // loading leaves nothing selected but keeps 7, and Charger later selects row 7.
                _Choix.SelectedIndex = _Lignes.FindIndex(l => l.Key == value);
            }
        }
    }
}
