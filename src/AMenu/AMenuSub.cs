/*
 * Renders a nested submenu as a ul that must sit directly under a MenuLink, with a table wrapper
 * inside IE 6 conditional comments, an optional arrow image, and padding list items at the top and
 * bottom. Child controls parsed from markup are held in Items and only added to Controls in
 * CreateChildControls. Width, margins, colors, font size and arrow image come from the nearest
 * ancestor AMenu found by GetMenu, and rendering throws when there is none. RenderBeginTag writes
 * the wrapper and arrow first, then opens the ul. RenderEndTag writes the bottom item, closes the
 * ul, then closes the wrapper.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Security;
using System.Security.Permissions;

namespace qualania {

[
ParseChildren(false),
PersistChildren(true),
ToolboxData("<{0}:AMenuSub runat=server></{0}:AMenuSub>")
]

public class AMenuSub : WebControl, INamingContainer {
	/// <summary>
	/// Parsed children collect here during parsing and are moved into Controls later; the Items
	/// setter replaces the whole list.
	/// </summary>
	ArrayList m_Items=new ArrayList();

	//#######################################################

	public AMenuSub() : base(HtmlTextWriterTag.Ul) {
	}

	//#######################################################

	protected override void OnInit(EventArgs e) {
		base.OnInit(e);
		// Checked at init, so a misplaced submenu fails before any rendering.
		if (	!(Parent is MenuLink)	) {
			throw new Exception("AMenuSub: parent is not MenuLink.");
		}
		// Every instance gets this same ID, overriding any ID given in markup; the id attribute
		// written in AddAttributesToRender comes from it.
		ID="SubMenu";
	}

	//#######################################################

	[
	EditorBrowsable(EditorBrowsableState.Never),
	Browsable(false)
	]
	public override Unit Height { get{return Unit.Empty;} set {} }

	/// <summary>
	/// These style overrides always return empty or fixed values and ignore assignments, so markup
	/// values for them are dropped and the base style rendering emits none of them.
	/// </summary>
	[
	EditorBrowsable(EditorBrowsableState.Never),
	Browsable(false)
	]
	public override Color ForeColor { get{return Color.Empty;} set {} }

	[
	EditorBrowsable(EditorBrowsableState.Never),
	Browsable(false)
	]
	public override Color BackColor { get{return Color.Empty;} set {} }

	[
	EditorBrowsable(EditorBrowsableState.Never),
	Browsable(false)
	]
	public override Color BorderColor { get{return Color.Empty;} set {} }

	[
	EditorBrowsable(EditorBrowsableState.Never),
	Browsable(false)
	]
	public override Unit BorderWidth { get{return Unit.Empty;} set {} }

	[
	EditorBrowsable(EditorBrowsableState.Never),
	Browsable(false)
	]
	public override BorderStyle BorderStyle { get{return BorderStyle.NotSet;} set {} }

	[
	EditorBrowsable(EditorBrowsableState.Never),
	Browsable(false)
	]
	public override FontInfo Font { get{return null;} }

	[
	EditorBrowsable(EditorBrowsableState.Never),
	Browsable(false)
	]
	public override bool Enabled { get{return true;} set {} }

	[
	EditorBrowsable(EditorBrowsableState.Never),
	Browsable(false)
	]
	public override string SkinID { get{return String.Empty;} set {} }

	[
	EditorBrowsable(EditorBrowsableState.Never),
	Browsable(false)
	]
	public override bool EnableTheming { get{return false;} set {} }

	[
	EditorBrowsable(EditorBrowsableState.Never),
	Browsable(false)
	]
	public override string ToolTip { get{return String.Empty;} set {} }

	[
	PersistenceMode(PersistenceMode.InnerProperty),
	DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
	]
	public ArrayList Items { get{return m_Items;} set{m_Items=value;} }

	[
	DefaultValue(typeof(Unit),"190px"), 
	Bindable(true),
	Category("Layout"),
	TypeConverter(typeof(System.Web.UI.WebControls.UnitConverter))
	]
	public override Unit Width {
		// A non-empty view-state value wins; otherwise the menu's SubWidth is used, or Unit.Empty
		// without a menu.
		get {
			object obj = ViewState["SubWidth"];
			if (	(obj != null) && ((Unit)obj != Unit.Empty)	)
				return (Unit)obj;
			AMenu m=GetMenu();
			if (m != null) return m.SubWidth;
			return Unit.Empty;
		}
		set { ViewState["SubWidth"] = value; }
	}

	[
	ReadOnly(true),
	Browsable(false),
	EditorBrowsable(EditorBrowsableState.Never),
	DefaultValue(typeof(Unit),"2px"),
	TypeConverter(typeof(System.Web.UI.WebControls.UnitConverter))
	]
	public virtual Unit Margin { 
		// Read-only passthrough of the menu's SubMargin, or empty without a menu.
		get{
			AMenu m=GetMenu();
			if (m != null) return m.SubMargin;
			return Unit.Empty;
		}
	}

	[
	ReadOnly(true),
	Browsable(false),
	EditorBrowsable(EditorBrowsableState.Never),
	DefaultValue(typeof(Unit),"16px"),
	TypeConverter(typeof(System.Web.UI.WebControls.UnitConverter))
	]
	public virtual Unit Indent { 
		get{
			AMenu m=GetMenu();
			if (m != null) return m.SubIndent;
			return Unit.Empty;
		}
	}

	//#######################################################

	public override void RenderBeginTag(HtmlTextWriter writer) {
		// Resolved before any output, so a missing menu throws before a partial wrapper is
		// written.
		AMenu m=GetMenu();
		if (m == null) {
			throw new Exception("AMenuSub: Menu is null.");
		}

		writer.WriteLine();
		// The IE 6 table wrapper gets a margin-top only for pixel font sizes; see
		// GetTableMarginTop.
		writer.Write("<!--[if lte IE 6]><table ");
		Unit msh=GetTableMarginTop(m);
		if (!msh.IsEmpty) {
			writer.Write("style=\"margin-top:"+msh.ToString()+"\"");
		}
		writer.WriteLine("><tr><td><![endif]-->");

		// The arrow img is written only when the menu names an image, and is offset upward by
		// GetImgTop.
		if (!String.IsNullOrEmpty(m.ArrowImage)) {
			writer.AddAttribute("class", "arrow");
			writer.AddAttribute("src", m.ArrowImage);
			Unit arrowTop=GetImgTop(m);
			if (!arrowTop.IsEmpty) {
				writer.AddStyleAttribute("top", arrowTop.ToString());
			}
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();
		}

		// Attributes added here stay pending on the writer and are applied to the ul by
		// base.RenderBeginTag, together with those from AddAttributesToRender.
		Unit mt=GetULMarginTop(m);
		if (!mt.IsEmpty) {
			writer.AddStyleAttribute("margin-top", mt.ToString());
		}

		// Width is written only when it is non-empty and AMenu.IsDefault says it differs from
		// 190px.
		if (Width != Unit.Empty) {
			if (!AMenu.IsDefault(Width.ToString(), "190px"))
				writer.AddStyleAttribute("width", Width.ToString());
		}
		base.RenderBeginTag(writer);

		// Top padding item inside the ul; it repeats the width check and adds the menu's border
		// color unless IsDefault matches it to #c6c6cc.
		writer.AddAttribute("class", "vpadding_top");
		if (Width != Unit.Empty) {
			if (!AMenu.IsDefault(Width.ToString(), "190px"))
				writer.AddStyleAttribute("width", Width.ToString());
		}
		if (!m.BorderColor.IsEmpty) {
			string bc = ColorTranslator.ToHtml(m.BorderColor);
			if (!AMenu.IsDefault(bc, "#c6c6cc"))
				writer.AddStyleAttribute("border-color", bc);
		}
		writer.RenderBeginTag(HtmlTextWriterTag.Li);
		writer.Write("&nbsp;");
		writer.RenderEndTag();

	}

	protected override void AddAttributesToRender(HtmlTextWriter writer) {
		AMenu m=GetMenu();
		if (m == null) {
			throw new Exception("AMenuSub: Menu is null.");
		}
		// Called from base.RenderBeginTag, so these attributes join the pending margin and width
		// styles on the ul.
		writer.AddAttribute("id", ClientID);

		writer.AddAttribute("class", "sub");
		if (!m.BackColor.IsEmpty) {
			string bg=ColorTranslator.ToHtml(m.BackColor);
			if (!AMenu.IsDefault(bg, "#f7f7f7"))
				writer.AddStyleAttribute("background-color", bg);
		}
	}

	public override void RenderEndTag(HtmlTextWriter writer) {
		AMenu m=GetMenu();
		if (m == null) {
			throw new Exception("AMenuSub: Menu is null.");
		}
		// The bottom padding item mirrors the top one and must be written before base.RenderEndTag
		// so it lands inside the ul.
		writer.AddAttribute("class", "vpadding_bottom");
		if (Width != Unit.Empty) {
			if (!AMenu.IsDefault(Width.ToString(), "190px"))
				writer.AddStyleAttribute("width", Width.ToString());
		}
		if (m != null && !m.BorderColor.IsEmpty) {
			string bc = ColorTranslator.ToHtml(m.BorderColor);
			if (!AMenu.IsDefault(bc, "#c6c6cc"))
				writer.AddStyleAttribute("border-color", bc);
		}
		writer.RenderBeginTag(HtmlTextWriterTag.Li);
		writer.Write("&nbsp;");
		writer.RenderEndTag();

		base.RenderEndTag(writer);

		writer.WriteLine();
		// Closes the IE 6 conditional wrapper opened in RenderBeginTag.
		writer.WriteLine("<!--[if lte IE 6]></td></tr></table></a><![endif]-->");
	}

	[
	PermissionSet(SecurityAction.Demand, Name="FullTrust")
	]
	protected override void AddParsedSubObject(Object obj) {
		// Everything parsed, literal text included, is stored; each item must be a Control because
		// CreateChildControls casts it in its foreach.
		m_Items.Add(obj);
	}

	protected override void CreateChildControls() {
		foreach (Control child in m_Items) {
			Controls.Add(child);
		}
	}

	protected override bool OnBubbleEvent(object sender, EventArgs e) {
		// Returning false handles nothing here, so bubbled events keep rising to the parent.
		return false;
	}

	/// <summary>
	/// Walks up the parent chain and returns the nearest AMenu, or null if none is found.
	/// </summary>
	public AMenu GetMenu() {
		Control c=Parent;
		while (c != null) {
			if (c is AMenu) return (AMenu)c;
			c=c.Parent;
		}
		return null;
	}

	protected Unit GetTableMarginTop(AMenu m) {
		if (m == null) {
			throw new Exception("AMenuSub: Menu is null.");
		}
		if (m.FontSize.IsEmpty || (m.FontSize.Type != UnitType.Pixel))
			return Unit.Empty;

		// Pixel font sizes only. For example, 16px gives 1.5*16+1 = 25 unrounded, while 13px gives
		// 20.5, which is passed to AMenu.RoundUp because it is below 15.
		double d=1.5*m.FontSize.Value+1;
		if (m.FontSize.Value < 15)
			d=AMenu.RoundUp(d);
		return new Unit(d.ToString()+"px");
	}
	protected Unit GetImgTop(AMenu m) {
		if (m == null) {
			throw new Exception("AMenuSub: Menu is null.");
		}
		if (m.FontSize.IsEmpty || (m.FontSize.Type != UnitType.Pixel))
			return Unit.Empty;

		// For example, 12px gives -(12+5) = -17px.
		double t=-(m.FontSize.Value+5);
		return new Unit(t.ToString()+"px");
	}
	protected Unit GetULMarginTop(AMenu m) {
		if (m == null) {
			throw new Exception("AMenuSub: Menu is null.");
		}
		if (m.FontSize.IsEmpty || (m.FontSize.Type != UnitType.Pixel))
			return Unit.Empty;

		// For example, 12px gives -(2*12+3) = -27px.
		double t=-(2*m.FontSize.Value+3);
		return new Unit(t.ToString()+"px");
	}
}

} //namespace
