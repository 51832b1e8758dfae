/*
 * Server controls that render a nested list menu in ASP.NET Web Forms: AMenu writes the outer ul,
 * each MenuLink writes an li, and each MenuLink builds one LinkButtonEx child that writes the
 * anchor inside it. During OnInit a MenuLink checks its parent, copies its text, command, postback
 * and client-click settings onto a new LinkButtonEx, then flags itself as a parent or top link and
 * works out the anchor width into Width_A. At render time both MenuLink and LinkButtonEx walk up
 * the tree to the AMenu and read its colors, border flag and sizes, writing only values that
 * differ from the stylesheet defaults. A click on the anchor posts back; LinkButton raises a
 * CommandEventArgs bubble event that MenuLink.OnBubbleEvent passes to Click handlers or sends
 * further up.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace qualania
{
    /// <summary>
    /// Renders the anchor of one MenuLink; all its settings come from that MenuLink (held in ml)
    /// and from the AMenu above it.
    /// </summary>
    public class LinkButtonEx : LinkButton
    {
        // MenuLink instance
        private MenuLink ml = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public LinkButtonEx(MenuLink link)
        {
            // A null link is rejected here because every render step reads ml without checking it
            // again.
            if (link == null) 
            {
                throw new Exception("LinkButtonEx: MenuLink is null.");
            }
            ml = link;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // The button must sit directly in the MenuLink's Controls, as MenuLink.OnInit adds it,
            // because ml.GetMenu and the submenu layout depend on that tree.
            if (!(this.Parent is MenuLink))
            {
                throw new Exception("LinkButtonEx: parent is not MenuLink.");
            }
        }

        public override void RenderBeginTag(System.Web.UI.HtmlTextWriter writer)
        {
            base.RenderBeginTag(writer);
        }

        /// <summary>
        /// Base attributes are not written; id, href, onclick and style are all built here, so
        /// anything the LinkButton base would emit is dropped.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // GetMenu walks up the parents, so this throws if the control tree has no AMenu above
            // the link at render time.
            AMenu m = ml.GetMenu();
            if (m == null)
            {
                throw new Exception("LinkButtonEx: Menu is null.");
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
            // A disabled link, or one with neither CommandName nor PostBackUrl, keeps this inert
            // href and never posts back.
            string href = "javascript:void(0)";
            if (ml.Enabled 
                && (!string.IsNullOrEmpty(this.CommandName) || !string.IsNullOrEmpty(this.PostBackUrl)))
            {
                // A "~/" url is resolved against the application root; any other url, including an
                // empty one, passes through unchanged.
                string url = AMenu.ToAbsolute(PostBackUrl);
                PostBackOptions o = new PostBackOptions(this);
                o.Argument = "";
                o.PerformValidation = false;
                o.ValidationGroup = "";
                o.ActionUrl = url;
                o.TrackFocus = false;
                o.ClientSubmit = true;
                o.AutoPostBack = false;
                o.RequiresJavaScriptProtocol = true;
                // With RequiresJavaScriptProtocol set, the reference comes back as a "javascript:"
                // script that submits the form to ActionUrl without running validation.
                href = Page.ClientScript.GetPostBackEventReference(o);
            }
            // The href is always written, either the inert value or the postback script.
            writer.AddAttribute(HtmlTextWriterAttribute.Href, href);
            if (!string.IsNullOrEmpty(this.OnClientClick))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, this.OnClientClick);
            }
            // IconImage is already made absolute by MenuLink's getter.
            if (!string.IsNullOrEmpty(ml.IconImage))
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundImage, ml.IconImage);
            }
            // Link Color
            if (!m.ForeColor.IsEmpty)
            {
                // A color set in markup as hex, for example #336666, comes back from ToHtml as
                // that hex string, which is then matched against the stylesheet default.
                string clr = System.Drawing.ColorTranslator.ToHtml(m.ForeColor);
                // Skip defaults
                if (!AMenu.IsDefault(clr, "#336666"))
                {
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Color, clr);
                }
            }
            // Link Width
            if (!this.ml.Width_A.IsEmpty)
            {
                // Width_A holds the width worked out in MenuLink.SaveLayout; it stays empty when
                // the menu or submenu width is unset or not in px or em.
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, this.ml.Width_A.ToString());
            }
            // Margin
            if (this.ml.IsTopLink && !m.Border)
            {
                // When the menu has no border, top-level anchors lose their margin; SaveLayout
                // likewise sets the margin offset to zero in that case, so the width stays in
                // step.
                writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0");
            }
        }
        
        /// <summary>
        /// The begin tag is left to the base; only the end tag for parent links is changed.
        /// </summary>
        public override void RenderEndTag(System.Web.UI.HtmlTextWriter writer)
        {
            // For a link with a submenu, "</a>" is wrapped so that IE before version 7 sees it
            // inside a comment and leaves the anchor open around what follows, while other
            // browsers read both pieces as ordinary comments and close the anchor here.
            if (this.ml.IsParent) writer.Write("<!--[if gte IE 7]><!-->");
            base.RenderEndTag(writer);
            if (this.ml.IsParent) writer.Write("<!--<![endif]-->");
        }
    }

    /// <summary>
    /// One li of the menu; children parsed between its tags, such as an AMenuSub, are kept in Items
    /// and added to the tree in CreateChildControls.
    /// </summary>
    [PersistChildren(true)]
    [ParseChildren(false)]
    [DefaultProperty("Text")]
    [DefaultEvent("Click")]
    [ToolboxData("<{0}:MenuLink runat=server></{0}:MenuLink>")]
    public class MenuLink : WebControl, INamingContainer
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MenuLink()
            : base(HtmlTextWriterTag.Li)
        { 
        }

        // Items declared between the MenuLink tags
        private System.Collections.ArrayList m_Items = new System.Collections.ArrayList();

        //EventHandler
        private event CommandEventHandler m_ItemClick;

        /// <summary>
        /// The anchor child created in OnInit; AddAttributesToRender reads its ClientID, so
        /// rendering before OnInit would fail.
        /// </summary>
        private LinkButtonEx m_lb = null;

        /// <summary>
        /// Runs after parsing, so m_Items already holds the declared children when Initialize looks
        /// for an AMenuSub among them.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (!(this.Parent is AMenu || this.Parent is AMenuSub))
            {
                throw new Exception("MenuLink: parent is not AMenu or AMenuSub.");
            }
            // The copy is made once here, so values set on the MenuLink later in the page life
            // cycle do not reach the button.
            m_lb = new LinkButtonEx(this);
            m_lb.ID = "LB";
            // With the fixed ID "LB" inside this naming container, the anchor's client id becomes
            // the li's client id plus a separator and "LB".
            m_lb.Text = this.Text;
            m_lb.CommandName = this.CommandName;
            m_lb.CommandArgument = this.CommandArgument;
            m_lb.PostBackUrl = this.PostBackUrl;
            m_lb.OnClientClick = this.OnClientClick;
            // The button is added before the declared children, so it comes first in Controls.
            this.Controls.Add(m_lb);
            // Initialize needs Parent, which is why it runs here and not in the constructor.
            Initialize();
        }

        // Hide
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override System.Web.UI.WebControls.Unit Height
        {
            // These overrides return empty values and discard any assignment, so styling set on a
            // MenuLink has no effect; its colors and sizes come from the AMenu.
            get { return Unit.Empty; }
            set {  }
        }

        // Hide
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override System.Web.UI.WebControls.Unit Width
        {
            get { return Unit.Empty; }
            set { }
        }

        // Hide
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override System.Drawing.Color ForeColor
        {
            get { return System.Drawing.Color.Empty; }
            set { }
        }

        // Hide
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override System.Drawing.Color BackColor
        {
            get { return System.Drawing.Color.Empty; }
            set { }
        }

        // Hide
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override System.Drawing.Color BorderColor
        {
            get { return System.Drawing.Color.Empty; }
            set { }
        }

        // Hide
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override System.Web.UI.WebControls.Unit BorderWidth
        {
            get { return Unit.Empty; }
            set { }
        }

        // Hide
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override System.Web.UI.WebControls.BorderStyle BorderStyle
        {
            get { return BorderStyle.NotSet; }
            set { }
        }

        // Hide
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override System.Web.UI.WebControls.FontInfo Font
        {
            get { return null; }
        }

        // Hide
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override string SkinID
        {
            get { return string.Empty; }
            set { }
        }

        // Hide
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override bool EnableTheming
        {
            get { return false; }
            set { }
        }

        // Child items
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public System.Collections.ArrayList Items
        {
            // Filled by AddParsedSubObject while the markup is parsed.
            get { return m_Items; }
            set { m_Items = value; }
        }

        #region props - design time

        // Design: Link text
        [Bindable(true)]
        [DefaultValue("")]
        [Category("Appearance")]
        public string Text
        {
            get
            {
                // Text and the other string properties below return an empty string, never null,
                // when unset.
                string s = (string)this.ViewState["Text"];
                return (s == null) ? string.Empty : s;
            }
            set { this.ViewState["Text"] = value; }
        }

        // Design: Icon url
        [Bindable(true)]
        [DefaultValue("")]
        [Category("Appearance")]
        [UrlProperty]
        public virtual string IconImage
        {
            get
            {
                string s = (string)this.ViewState["IconImage"];
                if (s == null) s = "";
                // The stored value stays app-relative; it is resolved on every read, so
                // "~/img/a.png" under an application at /app reads back as "/app/img/a.png".
                return AMenu.ToAbsolute(s);
            }
            set { this.ViewState["IconImage"] = value; }
        }

        // Design: Command name
        [Bindable(true)]
        [DefaultValue("")]
        [Category("Behavior")]
        public virtual string CommandName
        {
            get
            {
                string s = (string)this.ViewState["CommandName"];
                return (s == null) ? string.Empty : s;
            }
            set { this.ViewState["CommandName"] = value; }
        }

        // Design: Command argument
        [Bindable(true)]
        [DefaultValue("")]
        [Category("Behavior")]
        public virtual string CommandArgument
        {
            get
            {
                string s = (string)this.ViewState["CommandArgument"];
                return (s == null) ? string.Empty : s;
            }
            set { this.ViewState["CommandArgument"] = value; }
        }

        // Design: Post back url
        [Bindable(true)]
        [DefaultValue("")]
        [Category("Behavior")]
        public virtual string PostBackUrl
        {
            get
            {
                string s = (string)this.ViewState["PostBackUrl"];
                return (s == null) ? string.Empty : s;
            }
            set { this.ViewState["PostBackUrl"] = value; }
        }

        /// <summary>
        /// Kept under its own view-state key and rendered as the li's title attribute.
        /// </summary>
        [Bindable(true)]
        [DefaultValue("")]
        [Category("Behavior")]
        public override string ToolTip
        {
            get
            {
                string s = (string)this.ViewState["LinkToolTip"];
                return (s == null) ? string.Empty : s;
            }
            set { this.ViewState["LinkToolTip"] = value; }
        }

        #endregion

        #region props - runtime

        // Runtime: for internal use
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DefaultValue(false)]
        [ReadOnly(true)]
        public virtual bool IsParent
        {
            get
            {
                // Reads false when unset; IsParent and IsTopLink are set by Initialize on each
                // request.
                object o = this.ViewState["IsParent"];
                return (o != null) && ((bool)o);
            }
            set { this.ViewState["IsParent"] = value; }
        }

        // Runtime: for internal use
        [Browsable(false)]
        [ReadOnly(true)]
        [DefaultValue(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual bool IsTopLink
        {
            get
            {
                object o = this.ViewState["IsTopLink"];
                return (o != null) && ((bool)o);
            }
            set { this.ViewState["IsTopLink"] = value; }
        }

        // Runtime: for internal use
        [TypeConverter(typeof(UnitConverter))]
        [Browsable(false)]
        [DefaultValue(typeof(Unit), "0")]
        [ReadOnly(true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual Unit Width_A
        {
            get
            {
                object o = this.ViewState["Width_A"];
                // Reads Unit.Empty when SaveLayout never stored a width, which tells LinkButtonEx
                // to write no width.
                if ((o != null) && ((Unit)o != Unit.Empty)) return (Unit)o;
                return Unit.Empty;
            }
            set { this.ViewState["Width_A"] = value; }
        }

        #endregion

        #region events

        /// <summary>
        /// Handlers receive the MenuLink as sender and the CommandEventArgs built from the anchor's
        /// CommandName and CommandArgument.
        /// </summary>
        [Category("Action")]
        public event CommandEventHandler Click
        {
            add { m_ItemClick += value; }
            remove { m_ItemClick -= value; }
        }

        [Category("Behavior")]
        public string OnClientClick
        {
            get
            {
                string s = (string)this.ViewState["OnClientClick"];
                return (s == null) ? string.Empty : s;
            }
            set { this.ViewState["OnClientClick"] = value; }
        }

        #endregion

        public override void RenderBeginTag(System.Web.UI.HtmlTextWriter writer)
        {
            base.RenderBeginTag(writer);
        }

        /// <summary>
        /// Like LinkButtonEx, writes its own attribute set instead of calling the base, so only id,
        /// title, border and hover script appear on the li.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            AMenu m = GetMenu();
            if (m == null)
            {
                throw new Exception("MenuLink: Menu is null.");
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);

            if (!string.IsNullOrEmpty(this.ToolTip))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Title, this.ToolTip);
            }
            // Border color is taken from the menu, not from this link, since the link's own
            // BorderColor always reads empty.
            if (!m.BorderColor.IsEmpty) 
            {
                string clr = System.Drawing.ColorTranslator.ToHtml(m.BorderColor);
                // Skip defaults
                if (!AMenu.IsDefault(clr, "#c6c6cc"))
                {
                    writer.AddStyleAttribute(HtmlTextWriterStyle.BorderColor, clr);
                }
            }

            // Border
            if (this.IsTopLink && !m.Border) 
            {
                // Pairs with the zero anchor margin in LinkButtonEx when the menu's Border is
                // false.
                writer.AddStyleAttribute("border", "none");
            }

            string fore = "";
            string back = "";
            string foreHover = "";
            string backHover = "";
            // Each color is wrapped in single quotes so it can be dropped straight into the
            // JavaScript assignment below.
            if (!m.ForeColor.IsEmpty) fore = "'" + System.Drawing.ColorTranslator.ToHtml(m.ForeColor) + "'";
            if (!m.BackColor.IsEmpty) back = "'" + System.Drawing.ColorTranslator.ToHtml(m.BackColor) + "'";
            if (!m.ForeHover.IsEmpty) foreHover = "'" + System.Drawing.ColorTranslator.ToHtml(m.ForeHover) + "'";
            if (!m.BackHover.IsEmpty) backHover = "'" + System.Drawing.ColorTranslator.ToHtml(m.BackHover) + "'";
            // The script targets the anchor by its client id, for example 'menu_L1_LB';
            // getElementById is called without "document." because inline handlers resolve it
            // through the document in scope.
            string lbId = "'" + m_lb.ClientID + "'";

            // Hover
            if (this.Enabled)
            {
                // An onmouseover handler is written only when a hover color and the matching
                // normal color are both set; onmouseout then restores the normal colors, so it is
                // written only after onmouseover.
                bool useCode = false;
                string code = "";
                // Example: ForeColor #112233 and ForeHover #445566 give
                // "getElementById('x_LB').style.color='#445566';" for mouseover and the same with
                // '#112233' for mouseout.
                if (!string.IsNullOrEmpty(foreHover) && !string.IsNullOrEmpty(fore))
                {
                    if (!AMenu.IsDefault(foreHover, "#0000ff"))
                    {
                        code += "getElementById(" + lbId + ").style.color=" + foreHover + ";";
                    }
                }
                if (!string.IsNullOrEmpty(backHover) && !string.IsNullOrEmpty(back))
                {
                    if (!AMenu.IsDefault(backHover, "#dae0e4"))
                    {
                        code += "getElementById(" + lbId + ").style.backgroundColor=" + backHover + ";";
                    }
                }
                if (!string.IsNullOrEmpty(code))
                {
                    writer.AddAttribute("onmouseover", code);
                    useCode = true;
                }
                if (useCode)
                {
                    code = "";
                    if (!string.IsNullOrEmpty(fore))
                    {
                        code += "getElementById(" + lbId + ").style.color=" + fore + ";";
                    }
                    if (!string.IsNullOrEmpty(back))
                    {
                        code += "getElementById(" + lbId + ").style.backgroundColor=" + back + ";";
                    }
                    if (!string.IsNullOrEmpty(code))
                    {
                        writer.AddAttribute("onmouseout", code);
                    }
                }
            }
            else
            {
                // Disabled
                string code = "";
                // A disabled link gets only an onmouseover that keeps the normal colors, and no
                // onmouseout.
                if (!string.IsNullOrEmpty(fore))
                {
                    code += "getElementById(" + lbId + ").style.color=" + fore + ";";
                }
                if (!string.IsNullOrEmpty(back))
                {
                    code += "getElementById(" + lbId + ").style.backgroundColor=" + back + ";";
                }
                if (!string.IsNullOrEmpty(code))
                {
                    writer.AddAttribute("onmouseover", code);
                }
            }
        }

        public override void RenderEndTag(System.Web.UI.HtmlTextWriter writer)
        {
            base.RenderEndTag(writer);
        }

        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        protected override void AddParsedSubObject(object obj)
        {
            // When the link is disabled, parsed children are dropped, so it renders with no
            // submenu and Initialize never marks it as a parent.
            if (!this.Enabled) return;
            m_Items.Add(obj);
        }

        /// <summary>
        /// Declared children are added after the anchor, so in the rendered li they follow the
        /// anchor.
        /// </summary>
        protected override void CreateChildControls()
        {
            foreach (Control c in m_Items)
            {
                this.Controls.Add(c);
            }
        }

        /// <summary>
        /// Returning true stops the bubbling; returning false lets the framework pass the event on
        /// to the parent.
        /// </summary>
        protected override bool OnBubbleEvent(object sender, EventArgs e)
        {
            // On a disabled link every bubbled event is swallowed, including those from nested
            // submenu links.
            if (!Enabled) return true;
            // Only commands from an anchor are handled here; an event re-raised by a nested
            // MenuLink has the MenuLink as sender, so it passes through to the next ancestor.
            if (!(e is CommandEventArgs && sender is LinkButtonEx)) return false;
            if (m_ItemClick != null)
            {
                m_ItemClick(this, (CommandEventArgs)e);
                return true;
            }
            // With no Click handler, the event goes on up with this link as sender, so outer
            // MenuLinks let it pass and a page or container above can handle it.
            this.RaiseBubbleEvent(this, e);
            return true;
        }

        /// <summary>
        /// Menu instance
        /// </summary>
        /// <returns>Menu instance</returns>
        public AMenu GetMenu()
        {
            // The search starts at the parent and returns the first AMenu ancestor, so links
            // inside nested submenus still reach the outer menu; it returns null if there is none.
            Control c = this;
            while (c != null)
            {
                c = c.Parent;
                if (c is AMenu) return (AMenu)c;
            }
            return null;
        }

        /// <summary>
        /// Submenu instance
        /// </summary>
        /// <returns>Submenu instance</returns>
        public AMenuSub GetSubMenu()
        {
            // Only the direct parent is checked, so a link nested deeper gets null.
            if (!(this.Parent is AMenuSub)) return null;
            return (AMenuSub)this.Parent;
        }

        /// <summary>
        /// Do work
        /// </summary>
        protected void Initialize()
        {
            // IsParent is set only when some declared child is an AMenuSub; it is never cleared
            // here, so an earlier true from view state stays.
            foreach (Control c in m_Items)
            {
                if (c is AMenuSub)
                {
                    IsParent = true;
                    break;
                }
            }
            // A link directly under AMenu is top level; one under AMenuSub is not.
            IsTopLink = (this.Parent is AMenu);
            // SaveLayout depends on IsTopLink, so it must run after that flag is set.
            SaveLayout();
        }

        /// <summary>
        /// Save properties for sizing
        /// </summary>
        protected void SaveLayout()
        {
            // Computes the anchor width as the container width minus both margins and the indent,
            // in the container's own unit.
            double width = 0;
            double off; // Margins are not based
            double indent;
            double eff = 0;
            double emSize = 0;
            AMenu menu = GetMenu();
            if (menu == null) return;

            // Only a pixel FontSize is used as the em size; anything else falls back to 12.
            if (!menu.FontSize.IsEmpty && menu.FontSize.Type == UnitType.Pixel)
            {
                emSize = menu.FontSize.Value;
            }
            else
            {
                emSize = Unit.Parse("12px").Value;
            }

            // Top level link
            if (this.IsTopLink)
            {
                // An unset menu width, or one in a unit other than px or em, leaves Width_A unset.
                if (menu.Width.IsEmpty) return;
                if (menu.Width.Type != UnitType.Pixel && menu.Width.Type != UnitType.Em) 
                {
                    return; // Width of menu is wrong
                }

                width = menu.Width.Value;
                // Only the numeric Value of Margin and Indent is used, whatever their unit; for an
                // em menu they are treated as pixels and divided by the em size.
                off = menu.Margin.Value;  // Margins are not based
                indent = menu.Indent.Value;

                // With no border, top links get zero margin, so the margin is left out of the
                // width.
                if (!menu.Border) off = 0;
                // Example: Width 15em, font size 12px, margin 2, indent 16 give off 0.1667 and
                // indent 1.3333, so eff is 15 - (0.3333 + 1.3333) = 13.3333em.
                if (menu.Width.Type == UnitType.Em)
                {
                    // Convert to EMs
                    if (emSize == 0) emSize = 12; // Set default
                    off /= emSize;  // Margins are not based
                    indent /= emSize;
                }
                // Example in pixels: Width 200px, margin 2, indent 16 give 200 - (4 + 16) = 180px.
                eff = width - (2 * off + indent);
                // If margins and indent use up the whole width, for example width 10px with margin
                // 2 and indent 16, the full width 10px is kept.
                if (eff <= 0) eff = width; // No indent
                // The result is stored in the same unit as the container width, as a string parsed
                // back into a Unit.
                if (menu.Width.Type == UnitType.Em)
                {
                    this.Width_A = Unit.Parse(eff.ToString() + "em");
                }
                else
                {
                    this.Width_A = Unit.Parse(eff.ToString() + "px");
                }
            }
            else
            {
                // Submenu - must be in submenu
                AMenuSub submenu = GetSubMenu();
                // A non-top link outside an AMenuSub has no width source, so Width_A stays unset.
                if (submenu == null) return;
                if (submenu.Width.IsEmpty) return;
                if (submenu.Width.Type != UnitType.Pixel && submenu.Width.Type != UnitType.Em)
                {
                    return; // Width of submenu is wrong
                }
                // The submenu's Width, Margin and Indent are read here, and unlike the top level,
                // no border check zeroes the margin.
                width = submenu.Width.Value;
                off = submenu.Margin.Value;  // Margins are not based
                indent = submenu.Indent.Value;
                if (submenu.Width.Type == UnitType.Em)
                {
                    // Convert to EMs
                    if (emSize == 0) emSize = 12; // Set default
                    off /= emSize;  // Margins are not based
                    indent /= emSize;
                }
                // Same formula as for top links: width minus twice the margin minus the indent,
                // falling back to the full width when that is not positive.
                eff = width - (2 * off + indent);
                if (eff <= 0) eff = width; // No indent
                if (submenu.Width.Type == UnitType.Em)
                {
                    this.Width_A = Unit.Parse(eff.ToString() + "em");
                }
                else
                {
                    this.Width_A = Unit.Parse(eff.ToString() + "px");
                }
            }
        }
    }

    /// <summary>
    /// The outer ul of the menu; it holds the shared colors, sizes and border flag that MenuLink
    /// and LinkButtonEx read through GetMenu.
    /// </summary>
    [PersistChildren(true)]
    [ParseChildren(false)]
    [ToolboxData("<{0}:AMenu runat=server></{0}:AMenu>")]
    public class AMenu : WebControl, INamingContainer
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AMenu()
            : base(HtmlTextWriterTag.Ul)
        {
        }

        #region props - design time

        // Design: Font size of the menu, used for sizing when in px
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue(typeof(Unit), "")]
        [TypeConverter(typeof(UnitConverter))]
        public virtual Unit FontSize
        {
            // Each Unit property reads its view-state entry and falls back to the default shown in
            // its DefaultValue attribute when unset.
            get { return GetUnit("FontSize", Unit.Empty); }
            set { this.ViewState["FontSize"] = value; }
        }

        // Design: Margin of the top links
        [Bindable(true)]
        [Category("Layout")]
        [DefaultValue(typeof(Unit), "2px")]
        [TypeConverter(typeof(UnitConverter))]
        public virtual Unit Margin
        {
            // Margin unset reads as 2px, so a bordered top link loses 2 * 2 + 16 = 20 from the
            // menu width in SaveLayout.
            get { return GetUnit("Margin", Unit.Pixel(2)); }
            set { this.ViewState["Margin"] = value; }
        }

        // Design: Indent of the top links
        [Bindable(true)]
        [Category("Layout")]
        [DefaultValue(typeof(Unit), "16px")]
        [TypeConverter(typeof(UnitConverter))]
        public virtual Unit Indent
        {
            get { return GetUnit("Indent", Unit.Pixel(16)); }
            set { this.ViewState["Indent"] = value; }
        }

        // Design: Width of the submenus
        [Bindable(true)]
        [Category("Layout")]
        [DefaultValue(typeof(Unit), "190px")]
        [TypeConverter(typeof(UnitConverter))]
        public virtual Unit SubWidth
        {
            get { return GetUnit("SubWidth", Unit.Pixel(190)); }
            set { this.ViewState["SubWidth"] = value; }
        }

        // Design: Margin of the submenu links
        [Bindable(true)]
        [Category("Layout")]
        [DefaultValue(typeof(Unit), "2px")]
        [TypeConverter(typeof(UnitConverter))]
        public virtual Unit SubMargin
        {
            get { return GetUnit("SubMargin", Unit.Pixel(2)); }
            set { this.ViewState["SubMargin"] = value; }
        }

        // Design: Indent of the submenu links
        [Bindable(true)]
        [Category("Layout")]
        [DefaultValue(typeof(Unit), "16px")]
        [TypeConverter(typeof(UnitConverter))]
        public virtual Unit SubIndent
        {
            get { return GetUnit("SubIndent", Unit.Pixel(16)); }
            set { this.ViewState["SubIndent"] = value; }
        }

        // Design: Borders of the top items and margins of their links
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue(true)]
        public virtual bool Border
        {
            get
            {
                // Unset means true, so borders and link margins are on unless set to false.
                object o = this.ViewState["Border"];
                return (o == null) || ((bool)o);
            }
            set { this.ViewState["Border"] = value; }
        }

        // Design: Link color under the pointer
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue(typeof(System.Drawing.Color), "")]
        [TypeConverter(typeof(WebColorConverter))]
        public virtual System.Drawing.Color ForeHover
        {
            get
            {
                object o = this.ViewState["ForeHover"];
                return (o == null) ? System.Drawing.Color.Empty : (System.Drawing.Color)o;
            }
            set { this.ViewState["ForeHover"] = value; }
        }

        // Design: Link background under the pointer
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue(typeof(System.Drawing.Color), "")]
        [TypeConverter(typeof(WebColorConverter))]
        public virtual System.Drawing.Color BackHover
        {
            get
            {
                object o = this.ViewState["BackHover"];
                return (o == null) ? System.Drawing.Color.Empty : (System.Drawing.Color)o;
            }
            set { this.ViewState["BackHover"] = value; }
        }

        // Design: Arrow image url of the items with a submenu
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [UrlProperty]
        public virtual string ArrowImage
        {
            get
            {
                string s = (string)this.ViewState["ArrowImage"];
                if (s == null) s = "";
                return AMenu.ToAbsolute(s);
            }
            set { this.ViewState["ArrowImage"] = value; }
        }

        #endregion

        /// <summary>
        /// Writes only id, class, width, font size and colors, leaving the rest to the "amenu"
        /// stylesheet.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "amenu");
            // The width is written as set, for example "200px" or "15em".
            if (!this.Width.IsEmpty)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, this.Width.ToString());
            }
            // Skip defaults
            if (!this.FontSize.IsEmpty && !AMenu.IsDefault(this.FontSize.ToString(), "12px"))
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, this.FontSize.ToString());
            }
            // Each color is written only when set and not the stylesheet value given here.
            AddColor(writer, HtmlTextWriterStyle.Color, this.ForeColor, "#336666");
            AddColor(writer, HtmlTextWriterStyle.BackgroundColor, this.BackColor, "#f7f7f7");
            AddColor(writer, HtmlTextWriterStyle.BorderColor, this.BorderColor, "#c6c6cc");
        }

        /// <summary>
        /// Writes a color that is set and is not the default
        /// </summary>
        private static void AddColor(HtmlTextWriter writer, HtmlTextWriterStyle key, System.Drawing.Color color, string def)
        {
            // An unset color writes nothing, so the stylesheet value applies.
            if (color.IsEmpty) return;
            string clr = System.Drawing.ColorTranslator.ToHtml(color);
            if (!AMenu.IsDefault(clr, def))
            {
                writer.AddStyleAttribute(key, clr);
            }
        }

        /// <summary>
        /// Unit kept in the view state
        /// </summary>
        private Unit GetUnit(string key, Unit def)
        {
            // Returns def for a missing key; a stored value must be a Unit or the cast throws.
            object o = this.ViewState[key];
            return (o == null) ? def : (Unit)o;
        }

        /// <summary>
        /// Is the value the default of the stylesheet
        /// </summary>
        /// <returns>True when equal, ignoring case</returns>
        public static bool IsDefault(string value, string def)
        {
            // Case is ignored, so "#C6C6CC" and "#c6c6cc" both count as the default; null equals
            // only null.
            return string.Equals(value, def, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Rounds up to the next whole number
        /// </summary>
        public static double RoundUp(double d)
        {
            // Math.Ceiling rounds toward positive infinity: 13.2 gives 14 and -1.5 gives -1.
            return Math.Ceiling(d);
        }

        /// <summary>
        /// App-relative url (~/) made absolute; other urls as they are
        /// </summary>
        public static string ToAbsolute(string url)
        {
            // Null or empty input is returned as it is; only a url starting with "~" is resolved
            // through VirtualPathUtility.
            if (string.IsNullOrEmpty(url) || !url.StartsWith("~")) return url;
            return System.Web.VirtualPathUtility.ToAbsolute(url);
        }
    }
}
