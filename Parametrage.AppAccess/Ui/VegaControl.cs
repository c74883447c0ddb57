using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// Icônes nommées : l'art n'est pas fourni, chaque icône est une image vierge de la taille demandée
    /// </summary>
    public static class IconPack
    {
        static readonly Dictionary<string, Image> _Icons = new Dictionary<string, Image>();

        public static Image Get(string name, int size)
        {
            if (name == null)
                return null;
            var key = name + "@" + size;
            Image image;
            if (!_Icons.TryGetValue(key, out image))
                _Icons[key] = image = new Bitmap(size, size);
            return image;
        }
    }

    public class VPanel : Panel { }

    public class VGroupBox : GroupBox { }

    public class VLabel : Label { }

    public class VButton : Button
    {
        string _ImageFromIconPack;
        int _IconSize = 16;

        public VButton()
        {
            // une fenêtre réduite à l'échelle de sa police garde des boutons assez hauts pour leur libellé
            MinimumSize = new Size(0, 23);
        }

        public int IconSize
        {
            get { return _IconSize; }
            set { _IconSize = value; Image = IconPack.Get(_ImageFromIconPack, value); }
        }

        /// <summary>nom de l'icône affichée</summary>
        public string ImageFromIconPack
        {
            get { return _ImageFromIconPack; }
            set { _ImageFromIconPack = value; Image = IconPack.Get(value, _IconSize); }
        }

        /// <summary>le libellé peut tenir sur plusieurs lignes</summary>
        public bool MultiLineLabel { get; set; }
    }

    public class VCheckBox : CheckBox
    {
        string _ImageFromIconPack;

        public string ImageFromIconPack
        {
            get { return _ImageFromIconPack; }
            set { _ImageFromIconPack = value; Image = IconPack.Get(value, 16); }
        }
    }
}

namespace VegaControl.Templates
{
    public enum VButtonTemplateType
    {
        Ok,
        Cancel
    }

    /// <summary>
    /// Bouton standard : son modèle fixe son libellé et sa taille
    /// </summary>
    public class VButtonTemplate : Button
    {
        VButtonTemplateType _ButtonTemplate;

        public VButtonTemplate()
        {
            // taille standard, gardée quand la fenêtre est réduite à l'échelle de sa police
            MinimumSize = Size = new Size(75, 23);
        }

        public VButtonTemplateType ButtonTemplate
        {
            get { return _ButtonTemplate; }
            set { _ButtonTemplate = value; Text = value == VButtonTemplateType.Ok ? "OK" : "Annuler"; }
        }
    }
}
