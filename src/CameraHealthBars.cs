/*
 * Collects per-frame health bar requests from game code into a static buffer and draws them over
 * the camera image after it renders. AddHealthBar fills the shared array and resets it on the
 * first call of each new frame. OnPostRender then draws each stored entry as GL triangles in
 * normalized screen space: a dark plate, a health fill tinted by side, and an optional armor strip
 * above it. A second pass draws a pulsing repair icon beside damaged towers and castles that are
 * regenerating. Static helpers resolve dash-separated member paths on a Unit into display strings
 * by reflection and draw outlined GUI labels, and Update toggles bar hiding and debug stats from
 * the keyboard.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;
using UnityEngine;

// Behaviors are Components that can be attached to a GameObject.
// See https://docs.unity3d.com/ScriptReference/MonoBehaviour.html for further information

[RequireComponent( typeof( Camera ) )]
public class CameraHealthBars : MonoBehaviour
{
    /// <summary>
    /// None makes AddHealthBar return without storing anything, and the draw switch has no case for
    /// it.
    /// </summary>
    public enum HealthBarType { Warrior, Titan, Tower, Castle, None }
    public static bool showDebugStats;

    /// <summary>
    /// One queued bar. Health and armor are used as fractions of the bar width, so 1 fills it
    /// fully. Side 0 picks the first color pair and every other side picks the second.
    /// </summary>
    public struct HealthBar
    {
        public Vector3 pt;
        public float health;
        public int side;
        public HealthBarType type;
        public float armor;
        public Unit unit;
    }

    /// <summary>
    /// Shared by every camera with this component. It starts with room for 400 entries and doubles
    /// when full, so a frame with many units grows it for good.
    /// </summary>
    private static HealthBar[] healthBars = new HealthBar[400];
    /// <summary>
    /// Number of valid entries at the front of healthBars; entries past it are stale and are not
    /// drawn.
    /// </summary>
    private static int healthBarCount = 0;
    /// <summary>
    /// Frame number of the last AddHealthBar call, used to detect the first call of a new frame.
    /// </summary>
    private static int lastFrameRateCount = -1;
    private static Material lineMaterial;
    private static Material repairIconMaterial;

    private Camera cam;

    /// <summary>
    /// Each entry is a dash-separated member path read by GetFloatingStat; the first segment is
    /// skipped.
    /// </summary>
    public static List<string> redTextKeys = new List<string>();

    /// <summary>
    /// Sizes are in viewport units, where 1 is the full screen width or height: x is the bar width,
    /// y the bar height and z the plate border.
    /// </summary>
    public Vector3 hbSizeWarrior = new Vector3( 0.01f, 0.001f, 0.0001f );
    public Vector3 hbSizeTitan = new Vector3( 0.01f, 0.001f, 0.0001f );
    public Vector3 hbSizeTower = new Vector3( 0.01f, 0.001f, 0.0001f );
    public Vector3 hbSizeCastle = new Vector3( 0.01f, 0.001f, 0.0001f );
    /// <summary>
    /// Multiplies y to give the armor strip's height, and raises the plate top by the same amount.
    /// </summary>
    public float armorScale = 1.0f;
    /// <summary>
    /// Fractions of screen width; OnPostRender doubles them before converting to pixels.
    /// </summary>
    public float repairIconSizeTower = 0.01f;
    public float repairIconSizeCastle = 0.02f;

    /// <summary>
    /// colorPlate is the background. color0 and color1 fill health for side 0 and for other sides,
    /// and color2 and color3 fill armor the same way.
    /// </summary>
    public Color colorPlate = Color.black;
    public Color color0 = Color.cyan;
    public Color color1 = Color.red;
    public Color color2 = Color.green;
    public Color color3 = Color.green;

    public GUIStyle labelStyle;

    /// <summary>
    /// Format patterns for GetObjectString, picked by floatingTextFormatIndex; index 0 shows three
    /// decimals and index 2 shows none.
    /// </summary>
    public static string[] floatingTextFormat = { "#,###,###,###,###,##0.000", string.Empty, "#,###,###,###,###,##0" };
    public static int floatingTextFormatIndex = 0;

    void Start()
    {
        // Cached for OnPostRender, which needs its pixel size and WorldToScreenPoint.
        cam = GetComponent<Camera>();
        Debug.Log( "Setting up for: " + cam.name, cam );

        // Both materials are static and created only when absent, so later cameras reuse the ones
        // built by the first camera to start.
        CreateLineMaterial();
        CreateRepairIconMaterial();

        labelStyle = new GUIStyle();
        labelStyle.fontSize = 15;
        labelStyle.normal.textColor = Color.cyan;
        labelStyle.alignment = TextAnchor.MiddleCenter;
        labelStyle.fontStyle = FontStyle.Bold;
    }

    // All material settings using shader instructions can be put inside this function
    static void CreateLineMaterial()
    {
        if ( !lineMaterial )
        {
            // Unity's built-in colored shader renders plain vertex colors from GL calls.
            var shader = Shader.Find( "Hidden/Internal-Colored" );
            lineMaterial = new Material( shader );
            // Keeps the runtime material out of the scene and out of saved assets.
            lineMaterial.hideFlags = HideFlags.HideAndDontSave;
            // Turn backface culling off
            lineMaterial.SetInt( "_Cull", 0 );
            // Turn off depth writes
            lineMaterial.SetInt( "_ZWrite", 0 );
        }
    }

    /// <summary>
    /// Needs SpriteManager.instance to exist when the first camera starts, because its repair icon
    /// becomes the texture.
    /// </summary>
    static void CreateRepairIconMaterial()
    {
        if ( !repairIconMaterial )
        {
            var shader = Shader.Find( "Custom/Unlit-Alpha-NoFog" );
            repairIconMaterial = new Material( shader );
            repairIconMaterial.hideFlags = HideFlags.HideAndDontSave;
            repairIconMaterial.SetTexture( "_MainTex", SpriteManager.instance.repairIcon );
        }
    }

    public static void AddHealthBar( Vector3 p, float health, int side, HealthBarType type, float armor = 0, Unit unit = null )
    {
        if ( type == HealthBarType.None ) return;

        // The buffer is cleared lazily: the first call in a new frame resets the count, so bars
        // from earlier frames are dropped without a separate per-frame call. If no call arrives in
        // a frame, the previous frame's entries stay in place.
        if ( Time.frameCount != lastFrameRateCount )
        {
            lastFrameRateCount = Time.frameCount;
            healthBarCount = 0;
        }
        // Bars with zero or negative health are not queued, so dead units get no bar.
        if ( health > 0 )
        {
            healthBars[healthBarCount].pt = p;
            healthBars[healthBarCount].health = health;
            healthBars[healthBarCount].side = side;
            healthBars[healthBarCount].type = type;
            healthBars[healthBarCount].armor = armor;
            healthBars[healthBarCount].unit = unit;
            healthBarCount++;

            // Growing right after the write keeps a free slot for the next call; e.g. the 400th
            // entry makes the count 400 and the array becomes 800 long.
            if ( healthBarCount >= healthBars.Length )
            {
                Array.Resize( ref healthBars, healthBars.Length * 2 );
            }
        }
    }

    private void Update()
    {
        // B flips the global hide flag that OnPostRender checks before drawing.
        if ( Input.GetKeyDown( KeyCode.B ) )
        {
            GameMaster.instance.hideHealthBars = !GameMaster.instance.hideHealthBars;
        }

        if ( Input.GetKeyDown( KeyCode.I ) )
        {
            showDebugStats = !showDebugStats;
        }
    }

    /// <summary>
    /// Draws the text four times, shifted one pixel left, right, down and up in outColor, then once
    /// at the original spot, giving a one-pixel outline.
    /// </summary>
    public static void DrawOutline( Rect position, string text, GUIStyle style, Color outColor )
    {
        GUIStyle orgstyle = style;
        // GUIStyle is a reference type, so the caller's style changes while drawing; the original
        // color is saved and restored afterward.
        Color orgColor = style.normal.textColor;
        style.normal.textColor = outColor;
        position.x--;
        GUI.Label( position, text, style );

        position.x += 2;
        GUI.Label( position, text, style );

        position.x--;
        position.y--;
        GUI.Label( position, text, style );

        position.y += 2;
        GUI.Label( position, text, style );

        position.y--;
        style.normal.textColor = orgColor;

        GUI.Label( position, text, style );

        style = orgstyle;
    }

    /// <summary>
    /// Same outline as above, but the center copy uses inColor and the style is left with inColor
    /// as its text color.
    /// </summary>
    public static void DrawOutline( Rect position, string text, GUIStyle style, Color outColor, Color inColor )
    {
        GUIStyle orgstyle = style;
        style.normal.textColor = outColor;
        position.x--;
        GUI.Label( position, text, style );

        position.x += 2;
        GUI.Label( position, text, style );

        position.x--;
        position.y--;
        GUI.Label( position, text, style );

        position.y += 2;
        GUI.Label( position, text, style );

        position.y--;
        style.normal.textColor = inColor;

        GUI.Label( position, text, style );

        style = orgstyle;
    }

    /// <summary>
    /// Returns the formatted value of the first path in redTextKeys that resolves fully on unit, or
    /// an empty string if none does or unit is null. For a key "A-b-c", A is ignored, member b is
    /// read from unit and member c from that value.
    /// </summary>
    public static string GetFloatingStat( Unit unit )
    {
        foreach ( var v in redTextKeys )
        {
            var obj = (object)unit;

            if ( obj == null )
                return string.Empty;

            var type = obj.GetType();
            object newObj = null;

            Type newType = null;
            var newName = string.Empty;

            bool isList = false;

            // Includes private and public instance members, so a path can name either fields or
            // properties.
            var members = type.GetMembers( BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );

            var names = v.Split( '-' );
            // Starts at 1 to account for the skipped first segment; it must reach names.Length for
            // the path to count as resolved.
            int nameCount = 1;
            for ( var i = 1; i < names.Length; ++i )
            {
                bool foundMatch = false;

                // After stepping into a List, the next segment names an element type rather than a
                // member. The first element whose runtime type name matches becomes the current
                // object.
                if ( isList )
                {
                    isList = false;

                    // need to enumerate foreach
                    var list = (System.Collections.IEnumerable)obj;

                    foreach ( var listInstance in list )
                    {
                        var listType = listInstance.GetType();
                        if ( listType.Name == names[i] )
                        {
                            newName = listType.Name;
                            newType = listInstance.GetType();
                            newObj = listInstance;

                            foundMatch = true;

                            obj = listInstance;
                            type = obj.GetType();
                            members = type.GetMembers( BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
                            nameCount++;
                            break;
                        }
                    }
                }
                else
                {
                    for ( var j = 0; j < members.Length; ++j )
                    {
                        // Every field and property is read before its name is compared, so the
                        // getters of members listed before the match also run.
                        newObj = null;
                        switch ( members[j].MemberType )
                        {
                            case MemberTypes.Field:
                                var memInfo = (FieldInfo)members[j];
                                newObj = memInfo.GetValue( obj );
                                newType = memInfo.FieldType;
                                newName = memInfo.Name;
                                break;
                            case MemberTypes.Property:
                                var memInfoProp = (PropertyInfo)members[j];
                                newType = memInfoProp.PropertyType;
                                newObj = memInfoProp.GetValue( obj, null );
                                newName = memInfoProp.Name;
                                break;
                            default:
                                break;
                        }

                        // A match whose value is null stops the search here without setting
                        // foundMatch, so the path fails at this segment.
                        if ( members[j].Name == names[i] )
                        {
                            if ( newObj != null )
                            {
                                foundMatch = true;

                                obj = newObj;
                                type = obj.GetType();
                                members = type.GetMembers( BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
                                nameCount++;
                            }

                            break;
                        }
                    }
                }

                // Only the declared type of the matched member is checked, so a List-typed member
                // switches the next segment to element-type matching.
                if ( foundMatch )
                {
                    if ( newType.IsGenericType && newType.GetGenericTypeDefinition() == typeof( List<> ) )
                    {
                        isList = true;
                    }

                    continue;
                }

                // Any unmatched segment ends the walk and leaves nameCount short, so the next key
                // is tried.
                break;
            }

            // After a complete walk, newObj, newType and newName hold the final segment's value.
            if ( nameCount == names.Length )
            {
                return GetObjectString( newObj, newType, newName );
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Turns a value into display text. Null means the type has no text form, while string.Empty is
    /// returned for compiler backing fields.
    /// </summary>
    public static string GetObjectString( object instance, Type type, string name )
    {
        // Auto-property backing fields carry "BackingField" in their names and are not shown.
        if ( name.Contains( "BackingField" ) )
            return string.Empty;

        if ( type != null )
        {
            if ( type == typeof( Vector2Fixed ) )
            {
                var v2 = ( (Vector2Fixed)instance ).ToVector2();
                return string.Format( "({0},{1})", v2.x.ToString( floatingTextFormat[floatingTextFormatIndex] ), v2.y.ToString( floatingTextFormat[floatingTextFormatIndex] ) );
            }

            if ( type == typeof( LongModifier ) )
            {
                return null;
            }

            // long and int values are divided by 1000; e.g. 2500 becomes 2.5 and prints with three
            // decimals under index 0.
            if ( type == typeof( long ) )
            {
                return ( (long)instance / (double)1000 ).ToString( floatingTextFormat[floatingTextFormatIndex] );
            }

            if ( type == typeof( int ) && name.Contains( "Flag" ) )
            {
                return ( (int)instance / (double)1000 ).ToString( floatingTextFormat[floatingTextFormatIndex] );
            }

            if ( type == typeof( int ) )
            {
                return ( (int)instance / (double)1000 ).ToString( floatingTextFormat[floatingTextFormatIndex] );
            }

            if ( type == typeof( string ) )
            {
                return ( (string)instance ).ToString();
            }

            if ( type == typeof( bool ) )
            {
                return ( (bool)instance ) ? "1" : "0";
            }

            if ( type.IsEnum )
            {
                return ( (Enum)instance ).ToString();
            }

            if ( type.IsGenericType && type.GetGenericTypeDefinition() == typeof( List<> ) )
            {
                return null;
            }

            // See if top level type or interface is an array
            if ( type.IsArray )
            {
                return null;
            }

            // Unity objects, lists, arrays and other classes or interfaces have no text form and
            // yield null, as do value types not handled above.
            if ( instance as UnityEngine.Object != null )
            {
                return null;
            }

            if ( type.IsInterface || type.IsClass )
            {
                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Runs after this camera renders and draws over the finished image the bars queued during the
    /// frame.
    /// </summary>
    void OnPostRender()
    {
        // Ignore all health bars if we have been told to hide them
        if ( GameMaster.instance != null && GameMaster.instance.hideHealthBars )
            return;

        if ( healthBarCount == 0 )
            return;

        GL.PushMatrix();

        lineMaterial.SetPass( 0 );
        // LoadOrtho maps the screen to 0..1 on both axes, which is why bar sizes are viewport
        // fractions.
        GL.LoadOrtho();

        GL.Begin( GL.TRIANGLES );

        Vector3 hbSize = Vector3.zero;
        // Half a pixel in viewport units, shifting each bar onto pixel centers.
        Vector3 offset = new Vector3( 0.5f / cam.pixelWidth, 0.5f / cam.pixelHeight, 0f );
        // Height over width scales the horizontal border so it matches the vertical one in pixels.
        // At 1920x1080 with z 0.0001, the side border is 0.0001*0.5625*1920 ≈ 0.108 px, the same
        // as 0.0001*1080.
        float aspect = (float)cam.pixelHeight / (float)cam.pixelWidth;

        for ( var i = 0; i < healthBarCount; ++i )
        {
            HealthBar hb = healthBars[i];
            // Screen pixels of the world point, then divided into viewport units.
            Vector3 posHB = cam.WorldToScreenPoint( hb.pt );
            Vector3 V = new Vector3( posHB.x / cam.pixelWidth, posHB.y / cam.pixelHeight, 0f );
            V += offset;

            switch ( hb.type )
            {
                case HealthBarType.Warrior:
                    hbSize = hbSizeWarrior;
                    break;
                case HealthBarType.Titan:
                    hbSize = hbSizeTitan;
                    break;
                case HealthBarType.Castle:
                    hbSize = hbSizeCastle;
                    break;
                case HealthBarType.Tower:
                    hbSize = hbSizeTower;
                    break;
            }

            Vector3 hbSizeHalf = hbSize * 0.5f;

            // Draw black plate
            float xmin = V.x - hbSizeHalf.x - hbSize.z * aspect;
            float xmax = V.x + hbSizeHalf.x + hbSize.z * aspect;
            float ymin = V.y - hbSizeHalf.y - hbSize.z;
            float ymax = V.y + hbSizeHalf.y + hbSize.z;

            // With armor, the plate extends upward to back the armor strip drawn above the health
            // fill.
            if ( hb.armor > 0 )
            {
                ymax += hbSize.y * armorScale;
            }

            Vector3 C0 = new Vector3( xmin, ymin, 0f );
            Vector3 C1 = new Vector3( xmax, ymin, 0f );
            Vector3 C2 = new Vector3( xmin, ymax, 0f );
            Vector3 C3 = new Vector3( xmax, ymax, 0f );

            // Each quad is two triangles that share the C1 and C2 corners.
            GL.Color( colorPlate );
            GL.Vertex( C0 );
            GL.Vertex( C1 );
            GL.Vertex( C2 );

            GL.Vertex( C1 );
            GL.Vertex( C3 );
            GL.Vertex( C2 );

            // Draw health
            xmin = V.x - hbSizeHalf.x;
            // Fill width scales with health: with width 0.01 and health 0.5 it covers 0.005, the
            // left half of the bar.
            xmax = xmin + ( hbSize.x * hb.health );
            ymin = V.y - hbSizeHalf.y;
            ymax = V.y + hbSizeHalf.y;

            C0 = new Vector3( xmin, ymin, 0f );
            C1 = new Vector3( xmax, ymin, 0f );
            C2 = new Vector3( xmin, ymax, 0f );
            C3 = new Vector3( xmax, ymax, 0f );

            GL.Color( hb.side == 0 ? color0 : color1 );
            GL.Vertex( C0 );
            GL.Vertex( C1 );
            GL.Vertex( C2 );

            GL.Vertex( C1 );
            GL.Vertex( C3 );
            GL.Vertex( C2 );

            // Draw armor
            if ( hb.armor > 0 )
            {
                // Starts at the same left edge and sits directly on top of the health fill, with
                // its width scaled by armor the same way.
                xmax = xmin + ( hbSize.x * hb.armor );
                ymin = ymax;
                ymax = ymin + ( hbSize.y * armorScale );

                C0 = new Vector3( xmin, ymin, 0f );
                C1 = new Vector3( xmax, ymin, 0f );
                C2 = new Vector3( xmin, ymax, 0f );
                C3 = new Vector3( xmax, ymax, 0f );

                GL.Color( hb.side == 0 ? color2 : color3 );
                GL.Vertex( C0 );
                GL.Vertex( C1 );
                GL.Vertex( C2 );

                GL.Vertex( C1 );
                GL.Vertex( C3 );
                GL.Vertex( C2 );
            }
        }

        GL.End();

        GL.PopMatrix();

        // Draw tower/castle repair indicator
        float phase = ( Mathf.Sin( Time.time * 8 ) + 1.0f ) * 0.5f;
        var iconColor0 = Color.Lerp( color0, new Color( color0.r, color0.g, color0.b, 0.25f ), phase );
        var iconColor1 = Color.Lerp( color1, new Color( color1.r, color1.g, color1.b, 0.25f ), phase );

        GL.PushMatrix();

        repairIconMaterial.SetPass( 0 );
        // Switches to pixel coordinates because Graphics.DrawTexture takes a pixel rectangle here.
        GL.LoadPixelMatrix();

        for ( var i = 0; i < healthBarCount; ++i )
        {
            HealthBar hb = healthBars[i];

            if ( hb.type == HealthBarType.Tower || hb.type == HealthBarType.Castle )
            {
                // Only damaged structures with a known unit are checked. The icon appears only
                // once the regeneration effect's current delay has passed its duration.
                if ( hb.unit != null && hb.health < 1.0f )
                {
                    var ra = hb.unit.GetUnitEffect<RegenerateAfterDelayEffect>();
                    if ( ra != null && ra.currentDelay > ra.regenerateDelayDuration )
                    {
                        Vector3 posHB = cam.WorldToScreenPoint( hb.pt );

                        float repairIconSize = ( hb.type == HealthBarType.Tower ) ? repairIconSizeTower : repairIconSizeCastle;
                        float repairTowerHBSize = ( ( hb.type == HealthBarType.Tower ) ? hbSizeTower.x : hbSizeCastle.x ) * 0.5f;
                        // Converted to pixels: at 1920 wide, the tower icon size 0.01 becomes 38.4
                        // px and the bar's half width 0.005 becomes 9.6 px.
                        repairIconSize *= cam.pixelWidth * 2f;
                        repairTowerHBSize *= cam.pixelWidth;

                        // Places the icon just left of the bar. With the negative height, the rect
                        // spans from half an icon below posHB.y to half an icon above it; in the
                        // example that is ±19.2 px.
                        Rect r = new Rect( posHB.x - repairTowerHBSize - repairIconSize, posHB.y + repairIconSize * 0.5f, repairIconSize, -repairIconSize );

                        var color = hb.side == 0 ? iconColor0 : iconColor1;

                        Graphics.DrawTexture( r, SpriteManager.instance.repairIcon, new Rect( 0, 0, 1, 1 ), 0, 0, 0, 0, color, repairIconMaterial );
                    }
                }
            }
        }

        GL.End();

        GL.PopMatrix();
    }
}
