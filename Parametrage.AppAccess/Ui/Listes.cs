/*
 * Builds columned list views whose rows carry a data object. BListView<T>.AddLigne gets a row from
 * NewLigne, which sizes it to the current column count and colors it from the current row count.
 * It then raises AppelLigneParLigne so handlers fill the cells, and only after that appends the
 * row. Each BListItem wraps its sub-items in BCells, so handlers write cell text and read the
 * row's object through data.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// Colonne d'une BListView
    /// </summary>
    public class BColumnHeader : ColumnHeader
    {
        public Font ColFont { get; set; }
        public Color ColForeColor { get; set; }
        public Font Font { get; set; }
        public Color ForeColor { get; set; }
        public Image IconPackImg { get; set; }
        /// <summary>
        /// Hides the base read-only ListView with a settable property whose value is kept apart
        /// from the list the column actually belongs to.
        /// </summary>
        public new BListView ListView { get; set; }
        public Rectangle MargeColumn { get; set; }
        public Font SFont { get; set; }
    }

    /// <summary>
    /// Cellule d'une ligne : son texte et la donnée qu'elle porte
    /// </summary>
    public class BCell
    {
        readonly ListViewItem.ListViewSubItem _SubItem;

        internal BCell(ListViewItem.ListViewSubItem subItem) { _SubItem = subItem; }

        public string Text
        {
            get { return _SubItem.Text; }
            set { _SubItem.Text = value; }
        }

        public object donnee { get; set; }
    }

    /// <summary>
    /// Ligne d'une BListView : une cellule par colonne, plus une
    /// </summary>
    public class BListItem : ListViewItem
    {
        public BCell[] data { get; private set; }

        internal BListItem(int columns, object donnee)
        {
            // One cell per column plus one: with 3 columns, data has 4 entries and the item 4
            // sub-items, data[i] showing in column i and data[3] in none.
            data = new BCell[columns + 1];
            // Sub-item 0 already exists as the item's own text, so it is wrapped rather than
            // added.
            data[0] = new BCell(SubItems[0]) { donnee = donnee };
            for (int i = 1; i < data.Length; ++i)
                data[i] = new BCell(SubItems.Add("")) { donnee = donnee };
        }
    }

    /// <summary>
    /// Liste en colonnes
    /// </summary>
    public class BListView : ListView
    {
        public delegate void PSelectedIndexChanged(object sender, EventArgs e);

        /// <summary>
        /// Hides the base event: handlers attached through a BListView reference land here, those
        /// attached through a ListView reference on the base event; OnSelectedIndexChanged raises
        /// both.
        /// </summary>
        public new event PSelectedIndexChanged SelectedIndexChanged;

        public Color BackColor_ligne1 { get; set; }
        public Color BackColor_ligne2 { get; set; }
        public Control BClone { get; set; }
        public Control BCreer { get; set; }
        public Control BModifier { get; set; }
        public Control BSelect { get; set; }
        public Control BSupprimer { get; set; }
        public Color ColorDisable { get; set; }
        public Color ColorFondTotal { get; set; }
        public Color ColorGrille { get; set; }
        public Color ColorPreSelectFond { get; set; }
        public Color ColorSelectContour { get; set; }
        public Color ColorSelectFond { get; set; }
        public Color ColorTotal { get; set; }
        public bool FenetrePop { get; set; }
        public Color ForeColor_ligne1 { get; set; }
        public Color ForeColor_ligne2 { get; set; }
        public bool Metro { get; set; }
        public bool Quarantaine { get; set; }
        public int SelectNiveauTree { get; set; }
        public int TailleHeader { get; set; }
        public int Tailleligne { get; set; }
        public int TailleSupHeader { get; set; }
        public BColumnHeader TreeColumn { get; set; }
        public string TypeFormSaisie { get; set; }

        /// <summary>
        /// Single full-row selection that stays visible without focus; Selected and SelectedItem
        /// read only the first selected entry.
        /// </summary>
        public BListView()
        {
            View = View.Details;
            FullRowSelect = true;
            MultiSelect = false;
            HideSelection = false;
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            SelectedIndexChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Index de la ligne sélectionnée (-1 : aucune)
        /// </summary>
        public int Selected
        {
            get { return SelectedIndices.Count > 0 ? SelectedIndices[0] : -1; }
            set
            {
                // Clearing first means an out-of-range value such as -1 leaves no row selected.
                SelectedItems.Clear();
                if (value >= 0 && value < Items.Count)
                {
                    Items[value].Selected = true;
                    Items[value].Focused = true;
                }
            }
        }

        public BListItem SelectedItem
        {
            // null when nothing is selected or the selected item is not a BListItem.
            get { return SelectedItems.Count > 0 ? SelectedItems[0] as BListItem : null; }
        }

        /// <summary>
        /// Nouvelle ligne qui porte la donnée ; ses couleurs alternent
        /// </summary>
        protected BListItem NewLigne(object donnee)
        {
            // Cells are sized to the columns present now; a column added later has no cell in
            // existing rows.
            var line = new BListItem(Columns.Count, donnee);
            // Reads the count before the row is added: the first row (count 0) takes the ligne1
            // colors, the second the ligne2 colors, and so on; this holds only while rows are
            // appended at the end.
            bool first = Items.Count % 2 == 0;
            line.BackColor = first ? BackColor_ligne1 : BackColor_ligne2;
            line.ForeColor = first ? ForeColor_ligne1 : ForeColor_ligne2;
            return line;
        }
    }

    /// <summary>
    /// Liste en colonnes d'objets T : chaque ligne est remplie par AppelLigneParLigne
    /// </summary>
    public class BListView<T> : BListView
    {
        public delegate void PAppelLigneParLigne(ListView.ListViewItemCollection items, T donnee, BListItem ligne);

        public event PAppelLigneParLigne AppelLigneParLigne;

        public BListItem AddLigne(T donnee)
        {
            var line = NewLigne(donnee);
            // Raised before Items.Add, so handlers fill the cells of a row the list does not hold
            // yet.
            AppelLigneParLigne?.Invoke(Items, donnee, line);
            Items.Add(line);
            return line;
        }
    }
}
