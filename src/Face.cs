/*
 * Manages one square face of a level solid. The face owns a W×H grid of tile objects laid out on a
 * separate 2D counterpart object (face2d), plus the 3D quad meshes that show that grid through UVs
 * into the level's shared render texture. Start sizes the grid from the quad scale, places face2d
 * in the 2D layout, loads tiles from an XML map resource and adds a background. The first
 * FixedUpdate then finds neighbouring faces by matching edges in world space and draws edge and
 * corner backgrounds. The four TRANSITION_INFO fields link each edge to a neighbour and drive the
 * copying of border tiles into neighbours as hidden collider copies, and saveXml writes the grid
 * back in the format loadXml reads.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

public class Face : MonoBehaviour
{
    #region Structs
    /// <summary>
    /// Values run clockwise from TOP (1) to LEFT (4). getRotationBetweenFaces subtracts them, so
    /// reordering or renumbering changes the computed rotations. NONE (0) means no edge, as
    /// isInside returns for a point within the face.
    /// </summary>
    public enum EDGE
    {
        NONE,
        TOP,
        RIGHT,
        BOTTOM,
        LEFT
    }

    /// <summary>
    /// Describes one shared edge between a source face and a neighbour, filled by
    /// calculateTransitionInfo. The src fields are in the source face's local space and the dest
    /// fields are in the neighbour's.
    /// </summary>
    [System.Serializable]
    public struct TRANSITION_INFO
    {
        /// <summary>
        /// The neighbour across this edge; null when the edge has no match.
        /// </summary>
        public Face destface;
        /// <summary>
        /// Ends of the shared edge in the source face's local space, in the source face's own edge
        /// order as walked through indexOrder.
        /// </summary>
        public Vector3 v1_srcFace;
        public Vector3 v2_srcFace;

        /// <summary>
        /// The same edge ends in the neighbour's local space, stored in reverse of the neighbour's
        /// own edge order, which makes transitionVector_destFace point into the neighbour.
        /// </summary>
        public Vector3 v1_destFace;
        public Vector3 v2_destFace;

        /// <summary>
        /// Which edge of each face the match was found on.
        /// </summary>
        public Face.EDGE side_destFace;
        public Face.EDGE side_srcFace;

        /// <summary>
        /// Unit vectors perpendicular to the shared edge: the source one points out of the source
        /// face and the dest one points into the neighbour. A source left edge, for example, gives
        /// (-1, 0, 0).
        /// </summary>
        public Vector3 transitionVector_destFace;
        public Vector3 transitionVector_srcFace;

        /// <summary>
        /// Set by calculateTransitionInfo to a distance difference; findAdjacentFaces keeps the
        /// lowest value among faces with another parent.
        /// </summary>
        public float angle;
        public float dotProd;
    }


    /// <summary>
    /// Values double as indices into quads in recreateQuads: 0 is top-left, 1 top-right, 2
    /// bottom-left and 3 bottom-right.
    /// </summary>
    public enum QUARTER
    {
        TOP_LEFT = 0,
        TOP_RIGHT = 1,
        BOTTOM_LEFT = 2,
        BOTTOM_RIGHT = 3,
    }

    /// <summary>
    /// Values index GameController.instance.indent_pref and are what the XML map stores as an
    /// integer. QUARTER_QUAD (0) is also the prefab used for the single full-size quad when no
    /// quarter has an indent.
    /// </summary>
    public enum INDENT_TYPE
    {
        QUARTER_QUAD = 0,
        SMALL_HOLES = 1,
        BIG_HOLE = 2,
        EDGE_SMALL_A = 3,
        EDGE_SMALL_B = 4,
        EDGE_BIG_A = 5,
        EDGE_BIG_B = 6,
        CORNER_SMALL_A = 7,
        CORNER_SMALL_B = 8,
        CORNER_SMALL_C = 9,
        CORNER_BIG_A = 10,
        CORNER_BIG_B = 11,
        CORNER_BIG_C = 12,
    }

    /// <summary>
    /// This is a class, so setQuarterIndent, rotateQuarterIndent and flipQuarterIndent change the
    /// four INDENT_* fields in place. rotation is a z rotation in degrees, and xScale is 1 or -1
    /// after flips and multiplies the quad's x scale.
    /// </summary>
    [System.Serializable]
    public class INDENT_INFO
    {
        public INDENT_TYPE type;
        public float rotation;
        public float xScale = 1f;
    }
    #endregion Structs

    #region Attributes
    /// <summary>
    /// Makes checkBackgroundEdgesForSide accept every existing neighbour, so edges and corners are
    /// drawn whatever the neighbour's orientation.
    /// </summary>
    public bool forceCorners = false;
    /// <summary>
    /// World size of one grid cell. W and H are quadScale divided by this value, so a quadScale of
    /// 10 gives 10 / 1.25 = 8 cells per side.
    /// </summary>
    public const float tileSizeInMeters = 1.25f;
    public bool allowHidden = true;
    /// <summary>
    /// Placed quad whose x scale seeds quadScale in Start; recreateQuads destroys it and sets the
    /// field to null.
    /// </summary>
    public GameObject quad = null;
    /// <summary>
    /// Holds four quarter quads indexed by QUARTER, or a single full quad in slot 0.
    /// </summary>
    public GameObject[] quads = new GameObject[4];
    private RenderTexture renderTexture;
    /// <summary>
    /// Grid width and height in tiles, set in Start. All tile indexing uses yT * W + xT, with row 0
    /// at the top.
    /// </summary>
    public int W;
    public int H;
    /// <summary>
    /// Row-major tile grid of W*H objects, allocated by loadXml; null cells are empty.
    /// </summary>
    public GameObject[] tileMap;
    /// <summary>
    /// 2D counterpart that parents every tile object created for this face; tile local positions
    /// are measured from its centre.
    /// </summary>
    public GameObject face2d;
    public Button button = null;
    public int pathValue = 0;
    public GameObject background;

    /// <summary>
    /// One neighbour link per edge, rebuilt by findAdjacentFaces.
    /// </summary>
    public TRANSITION_INFO transitionInfoLeft;
    public TRANSITION_INFO transitionInfoRight;
    public TRANSITION_INFO transitionInfoTop;
    public TRANSITION_INFO transitionInfoBottom;
    
    /// <summary>
    /// Stays false until the first FixedUpdate has run the setup that depends on neighbours.
    /// </summary>
    private bool lateInit = false;
    /// <summary>
    /// Corners of a unit square centred on the origin, scaled by quadScale where they are used. The
    /// array order does not follow the perimeter, so indexOrder supplies the walk.
    /// </summary>
    public Vector3[] logicVertices = new Vector3[4] {
        new Vector3(-0.5f, -0.5f, 0),
        new Vector3( 0.5f,  0.5f, 0),
        new Vector3( 0.5f, -0.5f, 0),
        new Vector3(-0.5f,  0.5f),
    };
    /// <summary>
    /// Visits logicVertices as 0, 3, 1, 2, so consecutive pairs form the left, top, right and
    /// bottom edges in that order. The pair (0, 3), for example, runs from (-0.5, -0.5) to (-0.5,
    /// 0.5).
    /// </summary>
    static int[] indexOrder = new int[4] { 0, 3, 1, 2 };

    /// <summary>
    /// A crushed face is skipped in the neighbour search, and addOutsideTile does nothing while
    /// this is set.
    /// </summary>
    public bool isCrushed = false;
    public bool hasWarningSign = false;

    /// <summary>
    /// Tile names indexed by the ids used in the XML; entries follow the image order of the
    /// tileset.
    /// </summary>
    private List<String> editorTileNames = new List<String>();

    public WarningSign warningSign;

    /// <summary>
    /// Breakable blocks created on this face; createObject also adds each one to the level's list.
    /// </summary>
    public List<BreakableBlock> breakableBlocks = new List<BreakableBlock>();

    /// <summary>
    /// Set by createObject when a tile carries a TntBox; loadXml links it to
    /// linkedPolyhedronToTntBox.
    /// </summary>
    public TntBox tntBox = null;
    public int TNT_BOX_TIME = 60;
    public Polyhedron linkedPolyhedronToTntBox = null;
	public bool EXPLOSION_CAMERA_EVENT = true;
    
    /// <summary>
    /// Side length of the face in local units, copied from quad in Start. The grid spans
    /// -quadScale/2 to +quadScale/2.
    /// </summary>
    public float quadScale = 10.0f;

    public bool hasZeroWeight = false;

    public bool shiftCamera = false;

    public Vector3 shiftCameraPos;

    /// <summary>
    /// Indent settings per quarter, read by recreateQuads and written by saveXml.
    /// </summary>
    public INDENT_INFO INDENT_TL = new INDENT_INFO();
    public INDENT_INFO INDENT_TR = new INDENT_INFO();
    public INDENT_INFO INDENT_BL = new INDENT_INFO();
    public INDENT_INFO INDENT_BR = new INDENT_INFO();

    /// <summary>
    /// UVs of the last quad processed by calculateUV.
    /// </summary>
    public Vector2[] uvs;

    /// <summary>
    /// Breakable block that holds this face's star, set by createObject. FixedUpdate asks its
    /// AlignCharacterOnGrid to check the surrounding tiles once.
    /// </summary>
    public BreakableBlock breakableWallForStar = null;

    //this is needed to e.g. take down a rolling cube with a breakable block. The pressure switch is not part of the face.
    public Polyhedron[] pressureSwitchList;

    /// <summary>
    /// Hidden collider copies of this face's border tiles that it has placed in neighbours' face2d
    /// objects; deleteOutsideTilesInAdjacentFaces destroys them.
    /// </summary>
    public List<GameObject> outsideTilesInOtherFaces = new List<GameObject>();

    /// <summary>
    /// Position of this face in the level's render texture layout, taken from a global counter in
    /// Start.
    /// </summary>
    private int indexFace = 0;
    #endregion Attributes

    #region Methods
    void Start()
    {
        // Must be read before recreateQuads destroys quad. A scale of 10, for example, leads to an
        // 8×8 grid below.
        quadScale = quad.transform.localScale.x;

        // The side length is 12.8 times quadScale, truncated, which is 128 for a quadScale of 10.
        this.renderTexture = new RenderTexture((int)(12.8f * quadScale), (int)(12.8f * quadScale), 24);
        this.renderTexture.filterMode = FilterMode.Point;
        float faceGap = GameController.instance.level.face2Dgap;
        W = (int)(quadScale / tileSizeInMeters);
        H = (int)(quadScale / tileSizeInMeters);
        // Right limit for the 2D layout cursor; for W = 8 it is 80 - 10 = 70.
        float maxEditorX = 80f - W * tileSizeInMeters;

        // indexFace must be set before recreateQuads, because its calculateUV uses it to find this
        // face's region in the render texture.
        indexFace = GameController.instance.indexFace;
        recreateQuads();

        face2d = (GameObject) Instantiate(GameController.instance.face2d_pref);
        face2d.name = "2d " + transform.parent.gameObject.name + ": " + gameObject.name;
        // Places face2d at the current 2D layout cursor, offset by half the grid. The integer
        // division in W / 2 drops the half for an odd W.
        face2d.transform.position = new Vector3(-200f + GameController.instance.xFace2D + W / 2 * tileSizeInMeters, 200f + GameController.instance.yFace2D + H / 2 * tileSizeInMeters, 50f);
        // Advances the cursor. Once the cursor passes maxEditorX it returns to x 0 and moves y by
        // the same step, so faces fill the layout row by row.
        GameController.instance.xFace2D += (W * 16f + faceGap) / 12.8f;
        if (GameController.instance.xFace2D > maxEditorX)
        {
            GameController.instance.xFace2D = 0f;
            GameController.instance.yFace2D += (W * 16f + faceGap) / 12.8f;
        }

        // Each face takes the next index, so faces get distinct render texture regions in the
        // order their Start runs.
        GameController.instance.indexFace++;

	    // Needs W, H, quadScale and face2d from above, because createObject parents tiles to
	    // face2d and indexes the W×H grid.
	    loadXml();

        // createBackgroundTiles reads W to pick its sprite set, so it runs after the size has been
        // computed.
        createBackgroundTiles();
    }

    /// <summary>
    /// Stores the type, rotation and x scale for one quarter and then rebuilds every quad, so four
    /// calls (as loadXml makes) rebuild four times.
    /// </summary>
    public void setQuarterIndent(QUARTER quarter, INDENT_TYPE type, float rotation = 0, float xScale = 1)
    {
        if (quarter == QUARTER.TOP_LEFT)
        {
            INDENT_TL.type = type;
            INDENT_TL.rotation = rotation;
            INDENT_TL.xScale = xScale;
        }
        else if (quarter == QUARTER.TOP_RIGHT)
        {
            INDENT_TR.type = type;
            INDENT_TR.rotation = rotation;
            INDENT_TR.xScale = xScale;
        }
        else if (quarter == QUARTER.BOTTOM_LEFT)
        {
            INDENT_BL.type = type;
            INDENT_BL.rotation = rotation;
            INDENT_BL.xScale = xScale;
        }
        else if (quarter == QUARTER.BOTTOM_RIGHT)
        {
            INDENT_BR.type = type;
            INDENT_BR.rotation = rotation;
            INDENT_BR.xScale = xScale;
        }
        recreateQuads();
    }

    /// <summary>
    /// Destroys the existing quads and then builds new ones. It makes four quarter quads when any
    /// quarter has an indent other than QUARTER_QUAD, and one full-size quad otherwise. It then
    /// recomputes the UVs.
    /// </summary>
    void recreateQuads()
    {
        if (quad != null)
        {
            Destroy(quad);
			quad = null;
        }
        if (quads[0] != null)
        {
            Destroy(quads[0]);
        }
        if (quads[1] != null)
        {
            Destroy(quads[1]);
        }
        if (quads[2] != null)
        {
            Destroy(quads[2]);
        }
        if (quads[3] != null)
        {
            Destroy(quads[3]);
        }

        // One indented quarter is enough to switch all four quarters to separate quarter prefabs.
        if (INDENT_TL.type != INDENT_TYPE.QUARTER_QUAD ||
            INDENT_TR.type != INDENT_TYPE.QUARTER_QUAD ||
            INDENT_BL.type != INDENT_TYPE.QUARTER_QUAD ||
            INDENT_BR.type != INDENT_TYPE.QUARTER_QUAD)
        {
            quads[0] = (GameObject)Instantiate(GameController.instance.indent_pref[(int)INDENT_TL.type]);
            quads[0].transform.parent = transform;
            // Quarter centres sit a quarter of the face from the middle, for example (-2.5, 2.5)
            // for the top-left quarter at a quadScale of 10.
            quads[0].transform.localPosition = new Vector3(-quadScale / 4.0f, quadScale / 4.0f, 0);
            quads[0].transform.localRotation = Quaternion.Euler(new Vector3(0, 0, INDENT_TL.rotation));
            // Indent prefabs are scaled by the full face size, and an xScale of -1 mirrors the
            // quarter.
            quads[0].transform.localScale = new Vector3(quadScale * INDENT_TL.xScale, quadScale, quadScale);

            quads[1] = (GameObject)Instantiate(GameController.instance.indent_pref[(int)INDENT_TR.type]);
            quads[1].transform.parent = transform;
            quads[1].transform.localPosition = new Vector3(quadScale / 4.0f, quadScale / 4.0f, 0);
            quads[1].transform.localRotation = Quaternion.Euler(new Vector3(0, 0, INDENT_TR.rotation));
            quads[1].transform.localScale = new Vector3(quadScale * INDENT_TR.xScale, quadScale, quadScale);

            quads[2] = (GameObject)Instantiate(GameController.instance.indent_pref[(int)INDENT_BL.type]);
            quads[2].transform.parent = transform;
            quads[2].transform.localPosition = new Vector3(-quadScale / 4.0f, -quadScale / 4.0f, 0);
            quads[2].transform.localRotation = Quaternion.Euler(new Vector3(0, 0, INDENT_BL.rotation));
            quads[2].transform.localScale = new Vector3(quadScale * INDENT_BL.xScale, quadScale, quadScale);

            quads[3] = (GameObject)Instantiate(GameController.instance.indent_pref[(int)INDENT_BR.type]);
            quads[3].transform.parent = transform;
            quads[3].transform.localPosition = new Vector3(quadScale / 4.0f, -quadScale / 4.0f, 0);
            quads[3].transform.localRotation = Quaternion.Euler(new Vector3(0, 0, INDENT_BR.rotation));
            quads[3].transform.localScale = new Vector3(quadScale * INDENT_BR.xScale, quadScale, quadScale);

            for (int i = 0; i < 4; i++)
            {
                // A quarter whose prefab name starts with "quarter quad" is reset to half the face
                // size on all axes, which replaces the full-size scale and xScale set above.
                if (quads[i].name.StartsWith("quarter quad"))
                {
                    quads[i].transform.localScale = new Vector3(quadScale / 2f, quadScale / 2f, quadScale / 2f);
                }
            }

            calculateUV();
        }
        else
        {
            // With no indents, a single QUARTER_QUAD prefab at full face size covers the whole
            // face from slot 0.
            quads[0] = (GameObject)Instantiate(GameController.instance.indent_pref[0]);
            quads[0].transform.parent = transform;
            quads[0].transform.localPosition = new Vector3(0, 0, 0);
            quads[0].transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
            quads[0].transform.localScale = new Vector3(quadScale, quadScale, quadScale);

            calculateUV();
        }
    }

    /// <summary>
    /// Adds r and wraps the result once into [-180, 180], so 170 + 90 = 260 becomes -100. A single
    /// wrap is enough only while |r| is at most 360.
    /// </summary>
    void rotateWithinLimits(ref float angle, float r)
    {
        angle += r;
        if (angle > 180.0f)
        {
            angle -= 360.0f;
        }
        if (angle < -180.0f)
        {
            angle += 360.0f;
        }
    }
    /// <summary>
    /// Rotates one quarter's indent by r degrees and rebuilds the quads.
    /// </summary>
    public void rotateQuarterIndent(QUARTER quarter, float r)
    {
        if (quarter == QUARTER.TOP_LEFT)
        {
            rotateWithinLimits(ref INDENT_TL.rotation, r);
        }
        if (quarter == QUARTER.TOP_RIGHT)
        {
            rotateWithinLimits(ref INDENT_TR.rotation, r);
        }
        if (quarter == QUARTER.BOTTOM_LEFT)
        {
            rotateWithinLimits(ref INDENT_BL.rotation, r);
        }
        if (quarter == QUARTER.BOTTOM_RIGHT)
        {
            rotateWithinLimits(ref INDENT_BR.rotation, r);
        }

        recreateQuads();
        calculateUV();
    }

    /// <summary>
    /// Mirrors one quarter by negating its xScale; a second flip restores it.
    /// </summary>
    public void flipQuarterIndent(QUARTER quarter)
    {
        if (quarter == QUARTER.TOP_LEFT)
        {
            INDENT_TL.xScale *= -1f;
        }
        if (quarter == QUARTER.TOP_RIGHT)
        {
            INDENT_TR.xScale *= -1f;
        }
        if (quarter == QUARTER.BOTTOM_LEFT)
        {
            INDENT_BL.xScale *= -1f;
        }
        if (quarter == QUARTER.BOTTOM_RIGHT)
        {
            INDENT_BR.xScale *= -1f;
        }
        recreateQuads();
        calculateUV();
    }

    /// <summary>
    /// Points every quad's UVs at this face's region of the level's shared render texture, so the
    /// 3D face shows what is drawn on face2d. The loop stops at the first null quad slot.
    /// </summary>
    public void calculateUV()
    {
        float faceGap = GameController.instance.level.face2Dgap;
        float maxEditorX = 80f - W * tileSizeInMeters;

        for (int i = 0; i < quads.Length; i++)
        {
            if (quads[i] == null)
            {
                return;
            }
            MeshRenderer mesh_renderer = quads[i].GetComponent<MeshRenderer>();
            // In AR positioning the preview material replaces the face material. Both are shared
            // materials, so setting mainTexture below affects every renderer that uses them.
            if (GlobalSettings.AR_MODE && ARPositioningMenu.AR_POSITIONNING)
            {
                mesh_renderer.sharedMaterial = GameController.instance.ARPreviewMaterial;
            }
            else
            {
                mesh_renderer.sharedMaterial = GameController.instance.faceMaterial;
            }
            mesh_renderer.sharedMaterial.mainTexture = GameController.instance.level.renderTexture;
            mesh_renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;

            // Pixel origin of this face's region. Each tile is 16 pixels, so the region measures
            // W*16 by H*16.
            Vector2 posInRenderTex = GameController.instance.level.getTexturePositionForIndex(indexFace, (W * 16f), (H * 16f), faceGap);

            // MeshFilter.mesh returns a per-renderer mesh instance, so writing uv below does not
            // change the prefab's shared mesh.
            Mesh mesh = quads[i].GetComponent<MeshFilter>().mesh;
            int cap = mesh.vertices.Length;
            uvs = new Vector2[cap];
            for (int j = 0; j < cap; j++)
            {
                Vector3 worldPos = new Vector3(mesh.vertices[j].x, mesh.vertices[j].y, mesh.vertices[j].z);
                worldPos = quads[i].transform.TransformPoint(worldPos);
                // Brings each vertex into this face's local space divided by quadScale, so the
                // face spans -0.5 to 0.5; z is then flattened.
                worldPos = (transform.InverseTransformPoint(worldPos) / quadScale);
                worldPos = new Vector3(worldPos.x, worldPos.y, -0.5f);
                
                // Maps x from the range -0.5..0.5 to 0..W*16 pixels, adds the region origin and
                // divides by the texture size. For a quadScale of 10, the left edge gives
                // posInRenderTex.x / RTSize and the right edge gives (posInRenderTex.x + 128) /
                // RTSize.
                uvs[j] = new Vector2((posInRenderTex.x + (worldPos.x * (quadScale) + quadScale / 2f) / tileSizeInMeters * 16f) / LevelController.RTSize, (posInRenderTex.y + (worldPos.y * (quadScale) + quadScale / 2f) / tileSizeInMeters * 16f) / LevelController.RTSize);
            }
            mesh.uv = uvs;
        }
    }
    
    /// <summary>
    /// Highlights one quad with the indent-edit material, or restores the shared face material. A
    /// null slot falls back to slot 0, the full quad in the single-quad layout. The highlight uses
    /// material, which gives the renderer its own copy, while the restore assigns sharedMaterial.
    /// </summary>
    public void colorIndentQuad(int indexQuad, bool color)
    {
        if (quads[indexQuad] == null)
        {
            indexQuad = 0;
        }
        MeshRenderer mesh_renderer = quads[indexQuad].GetComponent<MeshRenderer>();
        if (color)
        {
            mesh_renderer.material = GameController.instance.faceMaterialForIndentEdit;
            mesh_renderer.material.mainTexture = GameController.instance.level.renderTexture;
        }
        else
        {
            mesh_renderer.sharedMaterial = GameController.instance.faceMaterial;
            mesh_renderer.sharedMaterial.mainTexture = GameController.instance.level.renderTexture;
        }
    }

    /// <summary>
    /// Returns the object at tile (xT, yT), or null when the cell is out of range or empty. With W
    /// = 8, tile (3, 2) reads index 2 * 8 + 3 = 19.
    /// </summary>
    public GameObject getTile(int xT, int yT)
    {
        if (xT < 0 || yT < 0)
        {
            return null;
        }
        if (xT >= W || yT >= H)
        {
            return null;
        }
        
        return tileMap[yT * W + xT];
    }

    /// <summary>
    /// Has no bounds check, so callers must pass 0 ≤ xT &lt; W and 0 ≤ yT &lt; H.
    /// </summary>
    public void setTile(int xT, int yT, GameObject go)
    {
        tileMap[yT * W + xT] = go;
    }

    /// <summary>
    /// Runs the neighbour-dependent setup once, on the first physics step after Start has built the
    /// tiles. The order is the neighbour search, then the star wall's tile check, then the
    /// background edges, which need the transition infos just computed.
    /// </summary>
    void FixedUpdate()
    {
        if (!lateInit)
        {
            findAdjacentFaces();
            if (breakableWallForStar != null)
            {
                breakableWallForStar.GetComponent<AlignCharacterOnGrid>().checkTilesAround();
            }
            createBackgroundEdgesAndCorners();

            lateInit = true;
        }
    }

    /// <summary>
    /// Copies this face's qualifying border tiles into targetFace as hidden collider copies. Only
    /// tiles on an edge whose neighbour is targetFace are copied, so the default null target copies
    /// nothing, and an inactive face copies nothing.
    /// </summary>
    public void addOutsideTilesToAdjacentFaces(Face targetFace = null)
    {
        if(!gameObject.activeInHierarchy)
        {
            return;
        }
        // Clear drops the references without destroying the objects; existing copies are removed
        // through deleteOutsideTilesInAdjacentFaces.
        outsideTilesInOtherFaces.Clear();
        for(int i = 0; i < W; i++)
        {
            for(int j = 0; j < H; j++)
            {
                if(getTile(i, j) != null)
                {
                    addOutsideTilesToAdjacentFacesFromSingleTile(i, j, getTile(i, j), targetFace);
                }
            }
        }
    }
    /// <summary>
    /// Pulls border tiles from each linked neighbour into this face by asking that neighbour to
    /// copy with this face as its target.
    /// </summary>
    public void addOutsideTilesFromAdjacentFaces()
    {
        if(transitionInfoLeft.destface != null)
        {
            transitionInfoLeft.destface.addOutsideTilesToAdjacentFaces(this);
        }
        if(transitionInfoRight.destface != null)
        {
            transitionInfoRight.destface.addOutsideTilesToAdjacentFaces(this);
        }
        if (transitionInfoTop.destface != null)
        {
            transitionInfoTop.destface.addOutsideTilesToAdjacentFaces(this);
        }
        if(transitionInfoBottom.destface != null)
        {
            transitionInfoBottom.destface.addOutsideTilesToAdjacentFaces(this);
        }
    }

    /// <summary>
    /// Filters a tile before copying it. The tile needs a BoxCollider2D or CircleCollider2D, and a
    /// tile carrying any of the components checked below is skipped. A corner tile is copied once
    /// for each of its two edges whose neighbour is targetFace.
    /// </summary>
    private void addOutsideTilesToAdjacentFacesFromSingleTile(int xT, int yT, GameObject obj, Face targetFace = null)
    {
        if(obj == null)
        {
            return;
        }
        if(obj.GetComponent<BoxCollider2D>() == null && obj.GetComponent<CircleCollider2D>() == null)
        {
            return;
        }

        if (obj.GetComponent<MovingMine>() != null || obj.GetComponent<Cannon>() != null)
        {
            return;
        }

        if(obj.GetComponent<SpikeTrap3D>() != null || obj.GetComponent<EditorStartObject>() != null)        
        {
            return;
        }

        if(obj.GetComponent<WalkerEnemy>() != null)
        {
            return;
        }
        if (obj.GetComponent<FlyingEnemy>() != null)
        {
            return;
        }
        if(obj.GetComponent<Blade>() != null || obj.GetComponent<Collectible>() != null)
        {
            return;
        }
        if(obj.GetComponent<Exit>() != null)
        {
            return;
        }

        if(obj.GetComponent<Crusher>() != null)
        {
            return;
        }

        if(obj.GetComponent<DrillRearm>() != null)
        {
            return;
        }

        if (obj.GetComponent<ConveyorBelt>() != null)
        {
            return;
        }
        if (obj.GetComponent<StaticObjectOnConveyorBelt>() != null)
        {
            return;
        }
        if(obj.GetComponent<FlapDoor>() != null)
        {
            return;
        }
        if(obj.GetComponent<PressureSwitch>() != null)
        {
            return;
        }
        if (obj.GetComponent<SwitchGravityTutorialTile>() != null)
        {
            return;
        }
        // Each edge test needs the tile on that border column or row and needs the edge's
        // neighbour to be targetFace.
        if (xT == 0 && transitionInfoLeft.destface != null && transitionInfoLeft.destface == targetFace)
        {
            addOutsideTile(transitionInfoLeft.destface, xT, yT, obj);
        }
        if (xT == W - 1 && transitionInfoRight.destface != null && transitionInfoRight.destface == targetFace)
        {
            addOutsideTile(transitionInfoRight.destface, xT, yT, obj);
        }
        if (yT == 0 && transitionInfoTop.destface != null && transitionInfoTop.destface == targetFace)
        {
            addOutsideTile(transitionInfoTop.destface, xT, yT, obj);
        }
        if (yT == (H - 1) && transitionInfoBottom.destface != null && transitionInfoBottom.destface == targetFace)
        {
            addOutsideTile(transitionInfoBottom.destface, xT, yT, obj);
        }    
    }

    /// <summary>
    /// Places a hidden copy of pref just outside the grid of face, where the tile would sit if this
    /// face's grid were unfolded onto face's plane. Copies of collectibles and breakable blocks are
    /// linked both ways to their originals.
    /// </summary>
    private void addOutsideTile(Face face, int x, int y, GameObject pref)
    {
        if(isCrushed)
        {
            return;
        }
        GameObject obj = Instantiate<GameObject>(pref);
        obj.GetComponentInChildren<SpriteRenderer>().enabled = false;
        obj.transform.parent = face.face2d.transform;
        if(obj.GetComponent<Collectible>() != null)
        {
            pref.GetComponent<Collectible>().outsideCollectible = obj.GetComponent<Collectible>();
            obj.GetComponent<Collectible>().mainCollectible = pref.GetComponent<Collectible>();
        }
        if (obj.GetComponent<BreakableBlock>() != null)
        {
            pref.GetComponent<BreakableBlock>().outsideBlock = obj.GetComponent<BreakableBlock>();
            obj.GetComponent<BreakableBlock>().mainBlock = pref.GetComponent<BreakableBlock>();
        }
        TRANSITION_INFO transitionInfo = getTransitionInfoForFace(face);
        // Rotation in quarter turns from this face's edge to the neighbour's. This face's LEFT (4)
        // meeting the neighbour's TOP (1) gives 1 - 4 = -3, wrapped to 1, and its opposite is -1.
        int rotation = getRotationBetweenFaces(transitionInfo.side_srcFace, transitionInfo.side_destFace);
        rotation = getOppositeRotation(rotation);
        // Rotates the grid coordinates into the neighbour's frame. Continuing the example with W =
        // 8, tile (0, 3) becomes (3, 7).
        Vector2 newVec = transformPosition(new Vector2(x, y), rotation, W, H);
        // Shifts the rotated position by a whole grid across the shared edge so it lands one cell
        // outside. In the example, TOP subtracts H and gives (3, -1), the row just above the
        // neighbour's top row.
        if(transitionInfo.side_destFace == EDGE.LEFT)
        {
            newVec = newVec + new Vector2(-W, 0);
        }
        if(transitionInfo.side_destFace == EDGE.RIGHT)
        {
            newVec = newVec + new Vector2(W, 0);
        }
        if(transitionInfo.side_destFace == EDGE.TOP)
        {
            newVec = newVec + new Vector2(0, -H);
        }
        if(transitionInfo.side_destFace == EDGE.BOTTOM)
        {
            newVec = newVec + new Vector2(0, H);
        }
        // Converts grid coordinates to face2d local coordinates, as createObject does. For a
        // quadScale of 10, cell (3, -1) gives (-1.25, 6.25).
        Vector2 translatedPosition = new Vector3(newVec.x * tileSizeInMeters - quadScale / 2f, -newVec.y * tileSizeInMeters + quadScale / 2f, 0);
        
        
        obj.transform.localRotation = pref.transform.localRotation;
        // Turns the copy by the same quarter turns so it lines up with the neighbour's grid; in
        // the example, -(-1) * 90 gives +90 degrees.
        obj.transform.Rotate(new Vector3(0, 0, -rotation * 90f));
        // Adds the half-tile centring offset and a z of 0.5. The earlier filter ensures the tile
        // has one of the two collider types.
        if(obj.GetComponent<BoxCollider2D>() != null)
        {
            Vector2 posToObjRotationOffset = getTranslationOffset(obj.GetComponent<BoxCollider2D>().size.x * 12.8f, obj.GetComponent<BoxCollider2D>().size.y * 12.8f, obj.transform.eulerAngles.z);
            
            obj.transform.localPosition = (new Vector3(translatedPosition.x, translatedPosition.y, 0.5f) + (Vector3)posToObjRotationOffset);
            outsideTilesInOtherFaces.Add(obj);
        }
        else if(obj.GetComponent<CircleCollider2D>() != null)
        {
            Vector2 posToObjRotationOffset = getTranslationOffset(obj.GetComponent<CircleCollider2D>().radius * 2f * 12.8f, obj.GetComponent<CircleCollider2D>().radius * 2f * 12.8f, obj.transform.eulerAngles.z);
            
            obj.transform.localPosition = (new Vector3(translatedPosition.x, translatedPosition.y, 0.5f) + (Vector3)posToObjRotationOffset);
            outsideTilesInOtherFaces.Add(obj);
        }

        
    }

    /// <summary>
    /// Difference of the EDGE values in quarter turns, with ±3 folded to ∓1 so results lie in
    /// -2..2. TOP to LEFT is 4 - 1 = 3, which is returned as -1.
    /// </summary>
    private int getRotationBetweenFaces(EDGE dirStart, EDGE dirEnd)
    {
        int r = (int)dirEnd - (int)dirStart;
        if(r == 3)
        {
            r = -1;
        }
        else if(r == -3)
        {
            r = 1;
        }
        return r;
    }

    /// <summary>
    /// Adds a half turn: 0 gives 2, 1 gives -1, -1 gives 1, and ±2 gives 0; any other value returns
    /// 0.
    /// </summary>
    private int getOppositeRotation(int r)
    {
        if(r == 0)
        {
            return 2;
        }
        if(r == 1)
        {
            return -1;
        }
        if(r == -1)
        {
            return 1;
        }
        if(r == 2 || r == -2)
        {
            return 0;
        }
        return 0;
    }

    /// <summary>
    /// Rotates cell coordinates within a W×H grid by quarter turns. ±2 mirrors both axes, -1 maps
    /// (x, y) to (y, W-1-x), 1 maps it to (H-1-y, x), and any other value leaves pos unchanged.
    /// With W = H = 8, (0, 3) gives (4, 0) for 1 and (7, 4) for ±2.
    /// </summary>
    public static Vector2 transformPosition(Vector2 pos, int rotation, int W, int H)
    {
        if(rotation == 0)
        {
            return pos;
        }
        else if(rotation == 2 || rotation == -2)
        {
            return new Vector2(W - 1 - pos.x, H - 1 - pos.y);
        }
        else if (rotation == -1)
        {
            return new Vector2(pos.y, W - 1 - pos.x);
        }
        else if (rotation == 1)
        {
            return new Vector2(H - 1 - pos.y, pos.x);
        }
        return pos;
    }

    /// <summary>
    /// Destroys every copy this face has placed in neighbours and empties the list.
    /// </summary>
    public void deleteOutsideTilesInAdjacentFaces()
    {
        for (int i = 0; i < outsideTilesInOtherFaces.Count; i++)
        {
            Destroy(outsideTilesInOtherFaces[i]);
        }
        outsideTilesInOtherFaces.Clear();
    }

    /// <summary>
    /// Enables or disables the box colliders of copies tagged "invisible block"; such copies must
    /// carry a BoxCollider2D.
    /// </summary>
    public void setOutsideInvisibleBlocksInAdjacentFaces(bool active)
    {
        for (int i = 0; i < outsideTilesInOtherFaces.Count; i++)
        {
            if(outsideTilesInOtherFaces[i].tag == "invisible block")
            {
                outsideTilesInOtherFaces[i].GetComponent<BoxCollider2D>().enabled = active;
            }
        }
    }

    /// <summary>
    /// Asks each neighbour to destroy all the copies it has placed, which includes copies in faces
    /// other than this one.
    /// </summary>
    public void deleteOutsideTilesFromAdjacentFaces()
    {
        if (transitionInfoLeft.destface != null)
        {
            transitionInfoLeft.destface.deleteOutsideTilesInAdjacentFaces();
        }
        if (transitionInfoRight.destface != null)
        {
            transitionInfoRight.destface.deleteOutsideTilesInAdjacentFaces();
        }
        if (transitionInfoTop.destface != null)
        {
            transitionInfoTop.destface.deleteOutsideTilesInAdjacentFaces();
        }
        if (transitionInfoBottom.destface != null)
        {
            transitionInfoBottom.destface.deleteOutsideTilesInAdjacentFaces();
        }
    }

    /// <summary>
    /// Uses the same fan-out as the method above to toggle the invisible-block copies held by each
    /// neighbour.
    /// </summary>
    public void setOutsideInvisibleBlocksFromAdjacentFaces(bool active)
    {
        if (transitionInfoLeft.destface != null)
        {
            transitionInfoLeft.destface.setOutsideInvisibleBlocksInAdjacentFaces(active);
        }
        if (transitionInfoRight.destface != null)
        {
            transitionInfoRight.destface.setOutsideInvisibleBlocksInAdjacentFaces(active);
        }
        if (transitionInfoTop.destface != null)
        {
            transitionInfoTop.destface.setOutsideInvisibleBlocksInAdjacentFaces(active);
        }
        if (transitionInfoBottom.destface != null)
        {
            transitionInfoBottom.destface.setOutsideInvisibleBlocksInAdjacentFaces(active);
        }
    }

    /// <summary>
    /// Fills the tile grid from an XML map stored as a text resource: indent settings, then tileset
    /// names, then CSV layers that makeList turns into objects. A missing resource leaves an empty
    /// grid and skips the warning sign and TNT setup.
    /// </summary>
    void loadXml()
    {
        tileMap = new GameObject[W * H];

        // The resource path is levels/<grandparent name>/<parent name>_<own name>. saveXml writes
        // to a folder named after the level object, so the grandparent must be that object for
        // saved maps to load.
        string fileName = this.transform.parent.gameObject.name + "_" + this.gameObject.name;
        string levelName = this.gameObject.transform.parent.gameObject.transform.parent.gameObject.name;
        XmlDocument xmlDoc = new XmlDocument();
        // A null resolver stops the parser from fetching external entities or DTDs.
        xmlDoc.XmlResolver = null;

        TextAsset textAsset = (TextAsset)Resources.Load("levels/" + levelName + "/" + fileName, typeof(TextAsset));
        if(textAsset == null)
        {
            return;
        }
        xmlDoc.LoadXml(textAsset.text);
        
        editorTileNames.Add(string.Empty); //since indices get save starting with one. 

        XmlNodeList mapTags = xmlDoc.GetElementsByTagName("map");
        XmlNode map = null;
        if (mapTags.Count > 0)
        {
            map = mapTags.Item(0);
        }
        
        // The map element must exist. Its children are handled in document order, so the tileset
        // must come before any layer that uses its names.
        foreach (XmlNode childNode in map.ChildNodes)
        {
            if (childNode.Name == "indent")
            {
                // The first four info children set the top-left, top-right, bottom-left and
                // bottom-right quarters in that order; any further children are ignored.
                int quarterCounter = 0;
                foreach (XmlNode newChild in childNode)
                {
                    int type = int.Parse(newChild.Attributes.GetNamedItem("type").Value);
                    int rotation = int.Parse(newChild.Attributes.GetNamedItem("rotation").Value);
                    // xScale is stored as an integer, 1 or -1.
                    int xScale = int.Parse(newChild.Attributes.GetNamedItem("xScale").Value);
                    if (quarterCounter == 0)
                    {
                        setQuarterIndent(Face.QUARTER.TOP_LEFT, (INDENT_TYPE)type, (float)rotation, (float)xScale);
                    }
                    if (quarterCounter == 1)
                    {
                        setQuarterIndent(Face.QUARTER.TOP_RIGHT, (INDENT_TYPE)type, (float)rotation, (float)xScale);
                    }
                    if (quarterCounter == 2)
                    {
                        setQuarterIndent(Face.QUARTER.BOTTOM_LEFT, (INDENT_TYPE)type, (float)rotation, (float)xScale);
                    }
                    if (quarterCounter == 3)
                    {
                        setQuarterIndent(Face.QUARTER.BOTTOM_RIGHT, (INDENT_TYPE)type, (float)rotation, (float)xScale);
                    }
                    quarterCounter++;
                }
            }
            if (childNode.Name == "tileset")
            {
                foreach (XmlNode newChild in childNode)
                {
                    // Each image source is cut to the part after its last '/' and loses its last
                    // four characters, so "a/b/wall.png" gives "wall". The source must contain a
                    // '/'. Names are appended in file order after the empty slot 0, so they get
                    // ids 1, 2, 3 and so on.
                    foreach(XmlElement imageChild in newChild)
                    {
                        String dirName = imageChild.Attributes.GetNamedItem("source").Value;
                        int i = 1;
                        for (; dirName[dirName.Length - i] != '/'; i++)
                        { }
                        string dirRest = dirName.Substring(0, dirName.Length - i);

                        String trimmedName = dirName.Substring(dirRest.Length + 1);
                        trimmedName = trimmedName.Substring(0, trimmedName.Length - 4);
                        editorTileNames.Add(trimmedName);
                    }
                }
            }

            if (childNode.Name == "layer")
            {
                foreach (XmlNode newChild in childNode)
                {
                    // Each child of a layer holds one CSV grid whose width is taken from W.
                    makeList(newChild.InnerText, W);
                }

            }            
        }

        
        // hasWarningSign may have been set while the tiles were created. The sign is parented to
        // face2d and linked back to this face.
        if (hasWarningSign)
        {
            GameObject go = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().warningSignParticles, 0, Vector3.zero, face2d.transform);
            go.transform.rotation = face2d.transform.rotation;
            go.GetComponent<WarningSign>().face = this;
            go.GetComponent<ScreenOrientateObject>().face = this;
            warningSign = go.GetComponent<WarningSign>();
        }

        // Gives the linked polyhedron an explosion child and hands the polyhedron to tntBox, which
        // a TntBox tile in this map must have created.
        if(linkedPolyhedronToTntBox != null)
        {
            GameObject explosionGo = new GameObject();
            linkedPolyhedronToTntBox.explosion = explosionGo.AddComponent<Explosion>();

            AnimatedParticle explosionAnim = explosionGo.AddComponent<AnimatedParticle>();
            explosionAnim.billboard = true;
            linkedPolyhedronToTntBox.explosion.polyhedron = linkedPolyhedronToTntBox;
            linkedPolyhedronToTntBox.explosion.name = "explosion";
            linkedPolyhedronToTntBox.explosion.transform.parent = linkedPolyhedronToTntBox.transform;
            linkedPolyhedronToTntBox.explosion.transform.localPosition = Vector3.zero;

            tntBox.linkedPolyhedron = linkedPolyhedronToTntBox;
        }
    }

    /// <summary>
    /// Turns one CSV grid into objects, with 0 meaning an empty cell. Cell i sits at x = i % W and
    /// y = i / W, so with W = 8, i = 19 gives (3, 2). The low 16 bits are the id into
    /// editorTileNames, and the top four bits carry rotation and x flip as saveXml writes them.
    /// </summary>
    void makeList(String nodeStr, int w)
    {
        string[] lineParts = nodeStr.Split(new string[] { "," }, System.StringSplitOptions.None);
        for(int i = 0; i < lineParts.Length; i++)
        {
            String word = lineParts[i];
            UInt32 index = UInt32.Parse(word);
            if(index == 0)
            {
                continue;
            }

            UInt32 tileId = index & 0x0000ffff;
            int x = i % W;
            int y = i / W;
            Vector2 tileWidthHeight = GameController.getEditorTileDimensions(editorTileNames[(int)tileId]);
            float rotation = 0;
            bool flippedX = false;
            // When several rotation bits are set, the last check wins; saveXml sets at most one of
            // them.
            if ((index & 0x80000000) != 0)
            {
                rotation = 90;
            }
            if((index & 0x40000000) != 0)
            {
                rotation = 180;
            }
            if((index & 0x20000000) != 0)
            {
                rotation = -90;
            }
            if ((index & 0x10000000) != 0)
            {
                flippedX = true;
            }
            createObject(editorTileNames[(int)tileId], x, y, (int)tileWidthHeight.x, (int)tileWidthHeight.y, rotation, flippedX);
            
        }
    }

    /// <summary>
    /// Writes the grid and indents to Assets/Resources/levels/&lt;level name&gt;/&lt;parent
    /// name&gt;_&lt;own name&gt;.xml in the format loadXml reads.
    /// </summary>
    public void saveXml()
    {
        XmlDocument xmlDoc = new XmlDocument();

        XmlElement map = xmlDoc.CreateElement("map");
        map.SetAttribute("version", "1.0");
        map.SetAttribute("orientation", "orthogonal");
        map.SetAttribute("renderorder", "right-down");
        map.SetAttribute("width", W.ToString());
        map.SetAttribute("height", H.ToString());
        map.SetAttribute("tilewidth", "16");
        map.SetAttribute("tileheight", "16");
        map.SetAttribute("nextobjectid", "1");
        xmlDoc.AppendChild(map);

        XmlElement indentNode = xmlDoc.CreateElement("indent");
        XmlElement indent = xmlDoc.CreateElement("info");
        indent.SetAttribute("type", ((int)INDENT_TL.type).ToString());
        // The rotation is truncated to a whole number of degrees on save.
        indent.SetAttribute("rotation", ((int)INDENT_TL.rotation).ToString());
        indent.SetAttribute("xScale", ((int)INDENT_TL.xScale).ToString());
        indentNode.AppendChild(indent);

        indent = xmlDoc.CreateElement("info");
        indent.SetAttribute("type", ((int)INDENT_TR.type).ToString());
        indent.SetAttribute("rotation", ((int)INDENT_TR.rotation).ToString());
        indent.SetAttribute("xScale", ((int)INDENT_TR.xScale).ToString());
        indentNode.AppendChild(indent);

        indent = xmlDoc.CreateElement("info");
        indent.SetAttribute("type", ((int)INDENT_BL.type).ToString());
        indent.SetAttribute("rotation", ((int)INDENT_BL.rotation).ToString());
        indent.SetAttribute("xScale", ((int)INDENT_BL.xScale).ToString());
        indentNode.AppendChild(indent);

        indent = xmlDoc.CreateElement("info");
        indent.SetAttribute("type", ((int)INDENT_BR.type).ToString());
        indent.SetAttribute("rotation", ((int)INDENT_BR.rotation).ToString());
        indent.SetAttribute("xScale", ((int)INDENT_BR.xScale).ToString());
        indentNode.AppendChild(indent);
        
        map.AppendChild(indentNode);
        XmlElement tileset = xmlDoc.CreateElement("tileset");
        tileset.SetAttribute("firstgid", "1");
        tileset.SetAttribute("name", "tiles");
        tileset.SetAttribute("tilewidth", "16");
        tileset.SetAttribute("tileheight", "16");

        // Ids come from getAllTypes. The tile elements carry these 0-based ids, the CSV below
        // stores id + 1, and loadXml rebuilds the names in image order from index 1.
        Dictionary<String, int> names = getAllTypes();
        tileset.SetAttribute("tilecount", names.Count.ToString());

        map.AppendChild(tileset);

        foreach (KeyValuePair<String, int> pair in names)
        {            
            XmlElement name = xmlDoc.CreateElement("tile");
            name.SetAttribute("id", pair.Value.ToString());

            XmlElement image = xmlDoc.CreateElement("image");
            Vector2 tileWidthHeight = GameController.getEditorTileDimensions(pair.Key);
            image.SetAttribute("width", ((int)tileWidthHeight.x).ToString());
            image.SetAttribute("height", ((int)tileWidthHeight.y).ToString());
            // loadXml strips this path back to the bare name.
            image.SetAttribute("source", "../../../tile editor assets/" + pair.Key + ".png");

            name.AppendChild(image);
            tileset.AppendChild(name);
        }

        XmlElement layer = xmlDoc.CreateElement("layer");
        layer.SetAttribute("name", "Tile Layer 1");
        layer.SetAttribute("width", W.ToString());
        layer.SetAttribute("height", H.ToString());

        map.AppendChild(layer);

        XmlElement tile = xmlDoc.CreateElement("data");
        tile.SetAttribute("encoding", "csv");

        string toBeSavedStr = String.Empty;
        
        for (int y = 0; y < H; y++)
        {
            for (int x = 0; x < W; x++)
            {
                if (getTile(x, y) != null)
                {
					string nameStr = getTile (x, y).name;
					// Instantiated objects get "(Clone)" appended to their names. It is stripped
					// here so the key matches getAllTypes, which strips it the same way.
					if (nameStr.Length >= 7 && nameStr.Substring (nameStr.Length - 7) == "(Clone)") {
						nameStr = nameStr.Substring (0, nameStr.Length - 7);
					}
					// The name is always found, because getAllTypes collected names from this same
					// tileMap.
					UInt32 cellValue = (UInt32)names[nameStr];

                    // A z rotation within a degree of 90, 180 or 270 sets one flag; any other
                    // angle is saved unrotated. loadXml turns the 270 flag into -90, which is the
                    // same orientation.
                    if (getTile(x, y).transform.eulerAngles.z >= 89f && getTile(x, y).transform.eulerAngles.z < 91f)
                    {
                        cellValue |= 0x80000000;
                    }
                    else if (getTile(x, y).transform.eulerAngles.z >= 179f && getTile(x, y).transform.eulerAngles.z < 181f)
                    {
                        cellValue |= 0x40000000;
                    }
                    else if (getTile(x, y).transform.eulerAngles.z >= 269f && getTile(x, y).transform.eulerAngles.z < 271f)
                    {
                        cellValue |= 0x20000000;
                    }
                    // Only an exact x scale of -1, as createObject sets for flipped tiles, counts
                    // as flipped.
                    if (getTile(x, y).transform.localScale.x == -1f)
                    {
                        cellValue |= 0x10000000;
                    }

                    // Adding 1 keeps 0 free for empty cells. The flag bits sit above the id, so
                    // the +1 only changes the low bits; id 2 rotated 90 degrees saves 0x80000003.
                    toBeSavedStr += (cellValue + 1).ToString() + ",";
                }
                else
                {
                    toBeSavedStr += "0,";
                }
            }
        }
        // Drops the trailing comma.
        toBeSavedStr = toBeSavedStr.Substring(0, toBeSavedStr.Length - 1);

        tile.InnerText = toBeSavedStr;

        layer.AppendChild(tile);

        // Creates the level folder if it is missing before saving.
        if (!System.IO.Directory.Exists(Application.dataPath + "/Resources/levels/" + GameController.instance.level.gameObject.name))
        {
            System.IO.Directory.CreateDirectory(Application.dataPath + "/Resources/levels/" + GameController.instance.level.gameObject.name);
        }
        xmlDoc.Save("Assets/Resources/levels/" + GameController.instance.level.gameObject.name + "/" + transform.parent.gameObject.name +"_"+ gameObject.name +".xml");
    }

    /// <summary>
    /// Maps each distinct tile name, without "(Clone)", to an id counted from 0 in first-seen
    /// row-major order. Half-tile suffixes stay part of the name, so createObject can restore them
    /// on load.
    /// </summary>
    public Dictionary<String, int> getAllTypes()
    {
        Dictionary<String, int> names = new Dictionary<String, int>();
        for (int i = 0; i < tileMap.Length; i++)
        {
            if (tileMap[i] != null)
            {
				string nameStr = tileMap [i].name;
                if (nameStr.Length >= 7 && nameStr.Substring(nameStr.Length - 7) == "(Clone)")
                {
					nameStr = nameStr.Substring (0, nameStr.Length - 7);
                }
                if(!names.ContainsKey(nameStr))
                {
                    names.Add(nameStr, names.Count);
                }
            }
        }
        return names;
    }

    /// <summary>
    /// Treats as solid any name containing "tile" or "stamp", plus the fixed names listed.
    /// createObject uses this to build collider sprites, and the background code uses it to decide
    /// where wear sprites go.
    /// </summary>
    public bool isSolidTileName(string name)
    {
        if (name.Contains("tile") || name.Contains("stamp") || name == "1deco_01" || name == "1deco_02" || name == "1deco_03" ||
                    name == "1deco_04" || name == "1deco_05" || name == "1deco_06" || name == "1deco_07" || name == "1deco_08" ||
                    name == "1deco_09" || name == "1deco_010" || name == "breakable_wall")
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Returns false for empty or out-of-range cells.
    /// </summary>
    public bool isSolidTile(int xT, int yT)
    {
        GameObject obj = getTile(xT, yT);
        if (obj != null)
        {
            return isSolidTileName(obj.name);
        }
        return false;
    }
	/// <summary>
	/// Creates one map object of the given type at tile (xT, yT) on face2d, puts it in the grid
	/// unless setTileMap is false, and points its components back at this face and the level. A
	/// "_h", "_j" or "_k" suffix sets a half-tile offset in x, y or both. Returns the object, or
	/// null when a character is already registered.
	/// </summary>
	public GameObject createObject(String type, int xT, int yT, int tileW = 16, int tileH = 16, float rotation = 0f, bool flippedX = false, bool setTileMap = true, bool halfTileX = false, bool halfTileY = false)
    {
        GameObject gameObject = null;

		// Top-left corner of the cell in face2d space; for a quadScale of 10, cell (0, 0) is (-5,
		// 5). The centring offset is added further down.
		float wT = xT * tileSizeInMeters - quadScale / 2f;
        float hT = -yT * tileSizeInMeters + quadScale / 2f;
		// type must have at least two characters. The suffix is removed before the lookup and
		// re-added to the object name below, so the saved name round-trips.
		if (type.Substring (type.Length - 2) == "_h") {
			type =  type.Substring (0, type.Length - 2);
			halfTileX = true;
		} else if (type.Substring (type.Length - 2) == "_j") {
			type = type.Substring (0, type.Length - 2);
			halfTileY = true;
		} else if (type.Substring (type.Length - 2) == "_k") {
			type = type.Substring (0, type.Length - 2);
			halfTileX = true;
			halfTileY = true;
		}
        // Solid names become sprite objects with colliders; "breakable_wall" is excluded so that
        // it comes from a prefab. Names containing "stamp" already match the first test, so the
        // second branch only takes deco names outside that list, and gives them no collider.
        if ((isSolidTileName(type) && type != "breakable_wall"))
        {
			gameObject = createAutoTile(type);
        }
        else if (type.Contains("deco") || type.Contains("stamp"))
        {
            gameObject = createAutoTile(type,false);
        }
        else
        {
            gameObject = (GameObject)Instantiate(GameController.instance.getPrefab(type));
        }
		if (gameObject != null)
        {
            // A start marker keeps its own object in the grid. Outside editor mode, the real
            // object is built from the name minus its last six characters at the same cell,
            // without replacing the marker in the grid.
            if (gameObject.GetComponent<EditorStartObject>() != null)
            {
                setTile(xT, yT, gameObject);
                if (!EditorController.editorMode)
                {
                    gameObject.GetComponent<EditorStartObject>().refObject = createObject(type.Substring(0, type.Length - 6), xT, yT, tileW, tileH, rotation, flippedX, false, halfTileX, halfTileY);
                }
            }
            else if (type == "character_start")
            {
                // The character start is recorded globally. Outside editor mode the character is
                // created there, then frozen and hidden.
                EditorController.characterStartFace = this;
                EditorController.characterStartX = xT;
                EditorController.characterStartY = yT;
                setTile(xT, yT, gameObject);
                if (!EditorController.editorMode)
                {
                    createObject("character", xT, yT, tileW, tileH, rotation, flippedX, false, halfTileX, halfTileY);
                    GameController.instance.character.setFrozen(true);
                    GameController.instance.character.setVisible(false);
                }
            }
            else if (type == "character")
            {
                // Only one character is registered; a second request returns null here.
                if(GameController.instance.character != null)
                {
                    return null;
                }
                gameObject.GetComponent<MovingObject>().currentFace = this;
                GameController.instance.character = gameObject.GetComponent<Character>();
                GameController.instance.characterMovingObject = gameObject.GetComponent<MovingObject>();
            }
            else
            {
                // setTileMap is false for objects created on a cell another object already holds,
                // such as start-marker objects and stars.
                if (setTileMap)
                {
                    setTile(xT, yT, gameObject);
                }
                if (type == "exit" || type == "exit_on_conveyor")
                {
                    GameController.instance.level.exit = gameObject.GetComponent<Exit>();
                }
            }
            gameObject.transform.parent = face2d.transform;
            gameObject.transform.localPosition = new Vector3(wT, hT, 0);

            if(gameObject.GetComponent<CloudPlatform>() != null)
            {
                gameObject.GetComponent<CloudPlatform>().face = this;
            }
            if (gameObject.GetComponent<Cannon>() != null)
            {
                gameObject.GetComponent<Cannon>().face = this;
            }
            if(gameObject.GetComponent<LaunchCannon>() != null)
            {
                gameObject.GetComponent<LaunchCannon>().face = this;
            }
            if (gameObject.GetComponent<MovingObject>() != null)
            {
                gameObject.GetComponent<MovingObject>().currentFace = this;
                gameObject.GetComponent<MovingObject>().startFace = this;
            }
            if(gameObject.GetComponent<ScreenOrientateObject>() != null)
            {
                gameObject.GetComponent<ScreenOrientateObject>().face = this;
            }
            if(gameObject.GetComponent<BladePathTile>() != null)
            {
                gameObject.GetComponent<BladePathTile>().face = this;
                gameObject.GetComponent<BladePathTile>().xT = xT;
                gameObject.GetComponent<BladePathTile>().yT = yT;
            }
            if (gameObject.GetComponent<BreakableBlock>() != null)
            {
                gameObject.GetComponent<BreakableBlock>().face = this;
                gameObject.GetComponent<BreakableBlock>().xT = xT;
                gameObject.GetComponent<BreakableBlock>().yT = yT;
                breakableBlocks.Add(gameObject.GetComponent<BreakableBlock>());
                GameController.instance.level.breakableBlocks.Add(gameObject.GetComponent<BreakableBlock>());
            }
            if(gameObject.GetComponent<Spinner>() != null)
            {
                gameObject.GetComponent<Spinner>().face = this;
            }
            if (gameObject.GetComponent<TntBox>() != null)
            {
                gameObject.GetComponent<TntBox>().face = this;
                tntBox = gameObject.GetComponent<TntBox>();
            }
            if (gameObject.GetComponent<Explosives>() != null)
            {
                gameObject.GetComponent<Explosives>().face = this;
            }
            if(gameObject.GetComponent<DrillRearm>() != null)
            {
                gameObject.GetComponent<DrillRearm>().face = this;
            }
            if (gameObject.GetComponent<Button>() != null)
            {
                gameObject.GetComponent<Button>().face = this;
                button = gameObject.GetComponent<Button>();
            }
            if (gameObject.GetComponent<PressureSwitch>() != null)
            {
                gameObject.GetComponent<PressureSwitch>().face = this;
            }
            if (gameObject.GetComponent<DrillTarget>() != null)
            {
                gameObject.GetComponent<DrillTarget>().face = this;
            }
            if(gameObject.GetComponent<SwitchGravityTutorialTile>() != null)
            {
                gameObject.GetComponent<SwitchGravityTutorialTile>().face = this;
            }
            if (gameObject.GetComponent<Collectible>() != null)
            {
                gameObject.GetComponent<Collectible>().xT = xT;
                gameObject.GetComponent<Collectible>().yT = yT;
            }
            // Cannons are also registered with the level.
            if (gameObject.GetComponent<Cannon>() != null)
            {
                GameController.instance.level.cannons.Add(gameObject.GetComponent<Cannon>());
            }
            // Invisible blocks are handed to the first enemy cube of the level's ChessBoardLevel
            // component, which must exist whenever such a tile is loaded.
            if(gameObject.tag == "invisible block")
            {
                GameController.instance.level.gameObject.GetComponent<ChessBoardLevel>().enemyCubes[0].GetComponent<RollingCubeEnemy>().invisibleBlocks.Add(gameObject);
            }

			
                    
            // Sets the world rotation from the saved angle and applies a flip as x scale -1,
            // before adding the centring offset.
            Quaternion rot = Quaternion.Euler(new Vector3(0, 0, rotation));
            gameObject.transform.rotation = rot;
            if (flippedX)
            {
                Vector3 newScale = gameObject.transform.localScale;
                newScale.x = -1f;
                gameObject.transform.localScale = newScale;
            }
            Vector2 translationOffset = getTranslationOffset(tileW, tileH, gameObject.transform.eulerAngles.z);
            gameObject.transform.localPosition += new Vector3(translationOffset.x, translationOffset.y, 0);


			// "(Clone)" is stripped before any half-tile suffix is added, so the suffix ends the
			// name.
			if (gameObject.name.Length >= 7 && gameObject.name.Substring (gameObject.name.Length - 7) == "(Clone)") {
				gameObject.name = gameObject.name.Substring (0, gameObject.name.Length - 7);
			}

			// Half-tile objects are shifted half a cell right and/or up and get their suffix back,
			// so getAllTypes saves the same name that was loaded.
			if (halfTileX == true && halfTileY == true) {
				gameObject.transform.localPosition += new Vector3 (+tileSizeInMeters/2f, + tileSizeInMeters/2f, 0);
                gameObject.name += "_k";
            } else if (halfTileX == true) {
				gameObject.transform.localPosition += new Vector3 (+tileSizeInMeters/2f,     0, 0);
                gameObject.name += "_h";
            } else if (halfTileY == true) {
				gameObject.transform.localPosition += new Vector3 (0, + tileSizeInMeters/2f, 0);
                gameObject.name += "_j";
            }

			// While the level's star is uncollected, a star-bearing block gets a star at its cell.
			// The star is kept out of the grid and linked to the block, and the block becomes
			// breakableWallForStar.
			if (!GlobalSettings.getInstance ().hasCollectedStar (GlobalSettings.getInstance ().levelNumber)) {
	
				if (type == "breakable_wall") {
					GameObject star = createObject ("star", xT, yT, 16, 16, rotation, false, false, false, false);
					gameObject.GetComponent<BreakableBlock> ().star = star.GetComponent<Star> ();
					breakableWallForStar = gameObject.GetComponent<BreakableBlock> ();
				}
				if (type == "breakable_block_with_star") {
					GameObject star = createObject ("star", xT, yT, 16, 16, rotation, false, false, false, false);
					gameObject.GetComponent<BreakableBlock> ().star = star.GetComponent<Star> ();
					breakableWallForStar = gameObject.GetComponent<BreakableBlock> ();
				}
			}


            return gameObject;
        }
        return null;
    }
    /// <summary>
    /// Offset from a cell's top-left corner to its centre: half a tile right and half a tile down,
    /// which is (0.625, -0.625).
    /// </summary>
    private Vector2 getTranslationOffset(float width, float height, float rotation)
    {
        return new Vector2(+tileSizeInMeters / 2.0f, -tileSizeInMeters / 2.0f);
    }
    /// <summary>
    /// Builds a bare sprite object named spriteName from the editor sprite of that name, falling
    /// back to the first sprite when none matches. The sorting order is 20 for RGB24 textures, 16
    /// for collider tiles and 10 otherwise. Colliders get the wall physics material.
    /// </summary>
    public GameObject createAutoTile(string spriteName, bool createCollider = true, int sortingOrder = 2)
    {
        int index = 0;
        for (int i = 0; i < GameController.instance.editorSprites.Length; i++)
        {
            if (GameController.instance.editorSprites[i].name == spriteName)
            {
                index = i;
                break;
            }
        }
        
        GameObject gameObject = new GameObject();
        gameObject.name = spriteName;
        SpriteRenderer sprRend = gameObject.AddComponent<SpriteRenderer>();
        sprRend.sprite = GameController.instance.editorSprites[index];
        if (sprRend.sprite.texture.format == TextureFormat.RGB24)
        {
            sprRend.sortingOrder = 20;
        }
        else if (createCollider) //it's a wall.
        {
            sprRend.sortingOrder = 16;
        }
        else
        {
            sprRend.sortingOrder = 10;
        }
        if (createCollider)
        {
            BoxCollider2D boxC = gameObject.AddComponent<BoxCollider2D>();
            boxC.sharedMaterial = GameController.instance.wallColliderMaterial;
        }
        return gameObject;
    }

    /// <summary>
    /// Adds one random background sprite behind the grid, chosen from the set that matches W = 4, 6
    /// or 8; for any other size no sprite is assigned. The material is taken from the sprite
    /// renderer of the "small_mine" prefab.
    /// </summary>
    void createBackgroundTiles()
    {
        background = new GameObject();
        SpriteRenderer sprRend = background.AddComponent<SpriteRenderer>();
        sprRend.sharedMaterial = GameController.instance.getPrefab("small_mine").GetComponentInChildren<SpriteRenderer>().sharedMaterial;
        int aux = 0;
        if(W == 8)
        {
            aux = UnityEngine.Random.Range(0, GameController.instance.backgroundTileSprites.Length);
            sprRend.sprite = GameController.instance.backgroundTileSprites[aux];
        }
        else if(W == 4)
        {
            aux = UnityEngine.Random.Range(0, GameController.instance.smallBackgroundTileSprites.Length);
            sprRend.sprite = GameController.instance.smallBackgroundTileSprites[aux];
        }
        else if(W == 6)
        {
            aux = UnityEngine.Random.Range(0, GameController.instance.mediumBackgroundTileSprites.Length);
            sprRend.sprite = GameController.instance.mediumBackgroundTileSprites[aux];
        }
        

        sprRend.sortingOrder = 0;
        background.transform.parent = face2d.transform;
        background.transform.localPosition = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Decorates the border on each side whose neighbour passes checkBackgroundEdgesForSide. It
    /// places a corner piece where two such sides meet, a random edge piece on each remaining cell
    /// of those sides, and a translucent wear sprite over any solid tile on those cells. Edge runs
    /// skip the first or last cell (range), where a corner already sits.
    /// </summary>
    private void createBackgroundEdgesAndCorners()
    {
        int range = 1;
        bool leftFaceExists = false;
        bool rightFaceExists = false;
        bool topFaceExists = false;
        bool bottomFaceExists = false;
        if (transitionInfoLeft.destface != null)
        {
            leftFaceExists = checkBackgroundEdgesForSide(transitionInfoLeft.destface, transitionInfoLeft);
        }
        if (transitionInfoRight.destface != null)
        {
            rightFaceExists = checkBackgroundEdgesForSide(transitionInfoRight.destface, transitionInfoRight);
        }
        if (transitionInfoTop.destface != null)
        {
            topFaceExists = checkBackgroundEdgesForSide(transitionInfoTop.destface, transitionInfoTop);
        }
        if (transitionInfoBottom.destface != null)
        {
            bottomFaceExists = checkBackgroundEdgesForSide(transitionInfoBottom.destface, transitionInfoBottom);
        }

        int aux = 0;
        
        if(topFaceExists && leftFaceExists)
        {
            GameObject obj = Instantiate(GameController.instance.backgroundCornerTiles_prefs[0]);
            obj.transform.parent = face2d.transform;
            // Corner pieces sit one full tile in from both edges, for example (-3.75, 3.75) at a
            // quadScale of 10. The wear sprite sits at the corner cell's centre, (-4.375, 4.375).
            obj.transform.localPosition = new Vector3(-quadScale/2f + tileSizeInMeters, quadScale / 2f - tileSizeInMeters, 0);
            if (isSolidTile(0, 0))
            {
                GameObject go = new GameObject();
                SpriteRenderer sprRend = go.AddComponent<SpriteRenderer>();
                sprRend.sprite = GameController.instance.foregroundWearsAndTearsSprites[0];
                sprRend.sortingOrder = 31;
                // Wear sprites are white at 28% opacity, using sorting order 31 for corners and 30
                // along edges.
                sprRend.color = new Color(1, 1, 1, 0.28f);

                go.transform.parent = face2d.transform;
                go.transform.localPosition = new Vector3(-quadScale / 2f + tileSizeInMeters/2, quadScale / 2f - tileSizeInMeters/2f, 0);

                Quaternion rot = Quaternion.Euler(new Vector3(0, 0, 180));
                go.transform.localRotation = rot;
            }
        }
        if (topFaceExists && rightFaceExists)
        {
            GameObject obj = Instantiate(GameController.instance.backgroundCornerTiles_prefs[1]);
            obj.transform.parent = face2d.transform;
            obj.transform.localPosition = new Vector3(quadScale / 2f - tileSizeInMeters, quadScale / 2f - tileSizeInMeters, 0);
            if (isSolidTile(W-1, 0))
            {
                GameObject go = new GameObject();
                SpriteRenderer sprRend = go.AddComponent<SpriteRenderer>();
                sprRend.sprite = GameController.instance.foregroundWearsAndTearsSprites[0];
                sprRend.sortingOrder = 31;
                sprRend.color = new Color(1, 1, 1, 0.28f);

                go.transform.parent = face2d.transform;
                go.transform.localPosition = new Vector3(+quadScale / 2f - tileSizeInMeters/2, quadScale / 2f - tileSizeInMeters/2, 0);

                Quaternion rot = Quaternion.Euler(new Vector3(0, 0, 90));
                go.transform.localRotation = rot;
            }
        }
        if (bottomFaceExists && leftFaceExists)
        {
            GameObject obj = Instantiate(GameController.instance.backgroundCornerTiles_prefs[2]);
            obj.transform.parent = face2d.transform;
            obj.transform.localPosition = new Vector3(-quadScale / 2f + tileSizeInMeters, -quadScale / 2f + tileSizeInMeters, 0);
            if (isSolidTile(0, H-1))
            {
                GameObject go = new GameObject();
                SpriteRenderer sprRend = go.AddComponent<SpriteRenderer>();
                sprRend.sprite = GameController.instance.foregroundWearsAndTearsSprites[0];
                sprRend.sortingOrder = 31;
                sprRend.color = new Color(1, 1, 1, 0.28f);

                go.transform.parent = face2d.transform;
                go.transform.localPosition = new Vector3(-quadScale / 2f + tileSizeInMeters/2, -quadScale / 2f + tileSizeInMeters/2f, 0);

                Quaternion rot = Quaternion.Euler(new Vector3(0, 0, -90));
                go.transform.localRotation = rot;
            }
        }
        if (bottomFaceExists && rightFaceExists)
        {
            GameObject obj = Instantiate(GameController.instance.backgroundCornerTiles_prefs[3]);
            obj.transform.parent = face2d.transform;
            obj.transform.localPosition = new Vector3(quadScale / 2f - tileSizeInMeters, -quadScale / 2f + tileSizeInMeters, 0);
            if (isSolidTile(W - 1, H - 1))
            {
                GameObject go = new GameObject();
                SpriteRenderer sprRend = go.AddComponent<SpriteRenderer>();
                sprRend.sprite = GameController.instance.foregroundWearsAndTearsSprites[0];
                sprRend.sortingOrder = 31;
                sprRend.color = new Color(1, 1, 1, 0.28f);

                go.transform.parent = face2d.transform;
                go.transform.localPosition = new Vector3(+quadScale / 2f - tileSizeInMeters/2, -quadScale / 2f + tileSizeInMeters/2, 0);

                Quaternion rot = Quaternion.Euler(new Vector3(0, 0, 0));
                go.transform.localRotation = rot;
            }
        }
        if(leftFaceExists)
        {
            int start = 0;
            int end = H;
            if(topFaceExists)
            {
                start = range;
            }
            if(bottomFaceExists)
            {
                end = H - range;
            }
            // With top and left present, bottom absent and H = 8, cells 1 to 7 get edge pieces,
            // because the corner covers cell 0.
            for (int i = start; i < end; i++)
            {
                float newX = -quadScale / 2f + tileSizeInMeters/2;
                float newY = quadScale / 2f - tileSizeInMeters/2;
                // Random.Range with integers excludes the upper bound, so edge prefabs are 0–4 and
                // wear sprites are 2 or 3.
                aux = UnityEngine.Random.Range(0, 5);
                GameObject obj = Instantiate(GameController.instance.backgroundEdgeTiles_prefs[aux]);
                obj.transform.parent = face2d.transform;
                obj.transform.localPosition = new Vector3(newX, newY - i * tileSizeInMeters, 0);

                // Edge pieces are rotated per side: left 90, right 270, top unrotated and bottom
                // 180 degrees. Wear sprites use their own angles.
                Quaternion rot = Quaternion.Euler(new Vector3(0, 0, 90));
                obj.transform.localRotation = rot;

                if (isSolidTile(0, i))
                {
                    GameObject go = new GameObject();
                    SpriteRenderer sprRend = go.AddComponent<SpriteRenderer>();    
                    aux = UnityEngine.Random.Range(2, 4);
                    sprRend.sprite = GameController.instance.foregroundWearsAndTearsSprites[aux];
                    sprRend.sortingOrder = 30;
                    sprRend.color = new Color(1, 1, 1, 0.28f);

                    go.transform.parent = face2d.transform;
                    go.transform.localPosition = new Vector3(newX, newY - i * tileSizeInMeters, 0);

                    rot = Quaternion.Euler(new Vector3(0, 0, 270));
                    go.transform.localRotation = rot;
                }
            }
        }
        if (rightFaceExists)
        {
            int start = 0;
            int end = H;
            if (topFaceExists)
            {
                start = range;
            }
            if (bottomFaceExists)
            {
                end = H - range;
            }
            for (int i = start; i < end; i++)
            {
                float newX = quadScale / 2f - tileSizeInMeters/2;
                float newY = quadScale / 2f - tileSizeInMeters/2;
                aux = UnityEngine.Random.Range(0, 5);
                GameObject obj = Instantiate(GameController.instance.backgroundEdgeTiles_prefs[aux]);
                obj.transform.parent = face2d.transform;
                obj.transform.localPosition = new Vector3(newX, newY - i * tileSizeInMeters, 0);

                Quaternion rot = Quaternion.Euler(new Vector3(0, 0, 270));
                obj.transform.localRotation = rot;

                if (isSolidTile(W-1, i))
                {
                    GameObject go = new GameObject();
                    SpriteRenderer sprRend = go.AddComponent<SpriteRenderer>();
                    aux = UnityEngine.Random.Range(2, 4);
                    sprRend.sprite = GameController.instance.foregroundWearsAndTearsSprites[aux];
                    sprRend.sortingOrder = 30;
                    sprRend.color = new Color(1, 1, 1, 0.28f);

                    go.transform.parent = face2d.transform;
                    go.transform.localPosition = new Vector3(newX, newY - i * tileSizeInMeters, 0);

                    rot = Quaternion.Euler(new Vector3(0, 0, 90));
                    go.transform.localRotation = rot;
                }
            }
        }
        if (topFaceExists)
        {
            int start = 0;
            int end = W;
            if (leftFaceExists)
            {
                start = range;
            }
            if (rightFaceExists)
            {
                end = W - range;
            }
            for (int i = start; i < end; i++)
            {
                float newX = -quadScale / 2f + tileSizeInMeters/2;
                float newY = quadScale / 2f - tileSizeInMeters/2;
                aux = UnityEngine.Random.Range(0, 5);
                GameObject obj = Instantiate(GameController.instance.backgroundEdgeTiles_prefs[aux]);
                obj.transform.parent = face2d.transform;
                obj.transform.localPosition = new Vector3(newX + i * tileSizeInMeters, newY, 0);

                if (isSolidTile(i, 0))
                {
                    GameObject go = new GameObject();
                    SpriteRenderer sprRend = go.AddComponent<SpriteRenderer>();
                    aux = UnityEngine.Random.Range(2, 4);
                    sprRend.sprite = GameController.instance.foregroundWearsAndTearsSprites[aux];
                    sprRend.sortingOrder = 30;
                    sprRend.color = new Color(1, 1, 1, 0.28f);

                    go.transform.parent = face2d.transform;
                    go.transform.localPosition = new Vector3(newX + i * tileSizeInMeters, newY, 0);

                    Quaternion rot = Quaternion.Euler(new Vector3(0, 0, 180));
                    go.transform.localRotation = rot;
                }
            }
        }
        if (bottomFaceExists)
        {
            int start = 0;
            int end = W;
            if (leftFaceExists)
            {
                start = range;
            }
            if (rightFaceExists)
            {
                end = W - range;
            }
            for (int i = start; i < end; i++)
            {
                float newX = -quadScale / 2f + tileSizeInMeters/2;
                float newY = -quadScale / 2f + tileSizeInMeters/2;
                aux = UnityEngine.Random.Range(0, 5);
                GameObject obj = Instantiate(GameController.instance.backgroundEdgeTiles_prefs[aux]);
                obj.transform.parent = face2d.transform;
                obj.transform.localPosition = new Vector3(newX + i * tileSizeInMeters, newY, 0);
                Quaternion rot = Quaternion.Euler(new Vector3(0, 0, 180));
                obj.transform.localRotation = rot;

                if (isSolidTile(i, H-1))
                {
                    GameObject go = new GameObject();
                    SpriteRenderer sprRend = go.AddComponent<SpriteRenderer>();
                    aux = UnityEngine.Random.Range(2, 4);
                    sprRend.sprite = GameController.instance.foregroundWearsAndTearsSprites[aux];
                    sprRend.sortingOrder = 30;
                    sprRend.color = new Color(1, 1, 1, 0.28f);

                    go.transform.parent = face2d.transform;
                    go.transform.localPosition = new Vector3(newX + i * tileSizeInMeters, newY, 0);

                    rot = Quaternion.Euler(new Vector3(0, 0, 0));
                    go.transform.localRotation = rot;
                }
            }
        }

    }

    /// <summary>
    /// Returns true when the neighbour's inward edge direction, taken to world space, has a
    /// component above 0.01 along this face's forward axis, or when forceCorners is set. info must
    /// be this face's link to sideFace, whose dest vector is in sideFace's space.
    /// </summary>
    private bool checkBackgroundEdgesForSide(Face sideFace, TRANSITION_INFO info)
    {
        Vector3 vec = info.transitionVector_destFace;

        vec = sideFace.transform.TransformVector(vec);
        vec.Normalize();

        float dotProdOwn = dotProd3D(transform.forward, vec);
        if (dotProdOwn > 0.01f || forceCorners )
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Toggles BoxCollider2D on grid objects only; circle colliders and copies placed in neighbours
    /// are left as they are.
    /// </summary>
    public void setCollidersEnable(bool enabled)
    {
        for (int j = 0; j < W; j++)
        {
            for (int i = 0; i < H; i++)
            {
                GameObject gameObject = getTile(j, i);
                if (gameObject != null)
                {
                    if (gameObject.GetComponent<BoxCollider2D>() != null)
                    {
                        gameObject.GetComponent<BoxCollider2D>().enabled = enabled;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called on a candidate neighbour, with srcFace as the face being linked. It compares each
    /// edge of srcFace with each edge of this face in world space and fills transitionInfo for the
    /// first pair whose ends coincide within 0.2 × AR_SCALE. Returns false when no edge matches,
    /// leaving transitionInfo unchanged.
    /// </summary>
    bool calculateTransitionInfo(Face srcFace, ref TRANSITION_INFO transitionInfo)
    {
        for (int i = 0; i < logicVertices.Length; i++)
        {
            int indexSrc1 = indexOrder[i];
            // (i + 1) % 4 pairs the last vertex back to the first, so i = 3 gives the bottom edge
            // from vertex 2 to vertex 0.
            int indexSrc2 = indexOrder[(i + 1) % 4];
            Vector2 srcFaceV1 = new Vector2(logicVertices[indexSrc1].x, logicVertices[indexSrc1].y) * quadScale;
            Vector2 srcFaceV2 = new Vector2(logicVertices[indexSrc2].x, logicVertices[indexSrc2].y) * quadScale;

            Vector3 tmpV1 = srcFace.transform.TransformPoint(srcFaceV1);
            Vector3 tmpV2 = srcFace.transform.TransformPoint(srcFaceV2);
            for (int j = 0; j < logicVertices.Length; j++)
            {
                int index1 = indexOrder[j];
                int index2 = indexOrder[(j + 1) % 4];
                Vector3 v1 = new Vector2(logicVertices[index1].x, logicVertices[index1].y) * quadScale;
                Vector3 v2 = new Vector2(logicVertices[index2].x, logicVertices[index2].y) * quadScale;

                Vector3 tmpV3 = transform.TransformPoint(v1);
                Vector3 tmpV4 = transform.TransformPoint(v2);

                bool sameEnds = false;
                bool crossed = false;
                if ((Mathf.Abs((tmpV1 - tmpV3).magnitude) < 0.2f * GameController.instance.level.AR_SCALE))
                {
					if ((Mathf.Abs((tmpV2 - tmpV4).magnitude) < 0.2f * GameController.instance.level.AR_SCALE))
                    {
                        sameEnds = true;
                        crossed = false;
                    }
                }
				// Edges may meet running the same way or the opposite way; crossed records the
				// opposite case.
				if ((Mathf.Abs((tmpV1 - tmpV4).magnitude) < 0.2f * GameController.instance.level.AR_SCALE))
                {
					if ((Mathf.Abs((tmpV2 - tmpV3).magnitude) < 0.2f * GameController.instance.level.AR_SCALE))
                    {
                        sameEnds = true;
                        crossed = true;
                    }
                }

                if (sameEnds)
                {
                    transitionInfo.destface = this;
                    if (crossed)
                    {
                        // Both branches store the neighbour's ends in reverse of its own edge
                        // order; in the not-crossed case, tmpV2 lies at the neighbour's first end.
                        transitionInfo.v1_destFace = transform.InverseTransformPoint(tmpV1);
                        transitionInfo.v2_destFace = transform.InverseTransformPoint(tmpV2);
                    }
                    else
                    {
                        transitionInfo.v1_destFace = transform.InverseTransformPoint(tmpV2);
                        transitionInfo.v2_destFace = transform.InverseTransformPoint(tmpV1);
                    }
                    transitionInfo.v1_srcFace = srcFace.transform.InverseTransformPoint(tmpV1);
                    transitionInfo.v2_srcFace = srcFace.transform.InverseTransformPoint(tmpV2);
                    // i and j follow the indexOrder walk: 0 is left, 1 top, 2 right and 3 bottom.
                    if (i == 0)
                    {
                        transitionInfo.side_srcFace = EDGE.LEFT;
                    }
                    if (i == 1)
                    {
                        transitionInfo.side_srcFace = EDGE.TOP;
                    }
                    if (i == 2)
                    {
                        transitionInfo.side_srcFace = EDGE.RIGHT;
                    }
                    if (i == 3)
                    {
                        transitionInfo.side_srcFace = EDGE.BOTTOM;
                    }
                    if (j == 0)
                    {
                        transitionInfo.side_destFace = EDGE.LEFT;
                    }
                    if (j == 1)
                    {
                        transitionInfo.side_destFace = EDGE.TOP;
                    }
                    if (j == 2)
                    {
                        transitionInfo.side_destFace = EDGE.RIGHT;
                    }
                    if (j == 3)
                    {
                        transitionInfo.side_destFace = EDGE.BOTTOM;
                    }

                    //calculate vector that goes in the direction of the face to get to the new starting position
                    Vector3 tmp = transitionInfo.v1_destFace - transitionInfo.v2_destFace;
                    // (y, -x) turns the edge direction a quarter turn clockwise. For a source left
                    // edge, v1 - v2 is (0, -1), which gives (-1, 0), pointing out of the face; the
                    // reversed dest order makes the dest vector point into the neighbour.
                    transitionInfo.transitionVector_destFace = new Vector3(tmp.y, -tmp.x, 0);
                    transitionInfo.transitionVector_destFace.Normalize();

                    tmp = transitionInfo.v1_srcFace - transitionInfo.v2_srcFace;
                    transitionInfo.transitionVector_srcFace = new Vector3(tmp.y, -tmp.x, 0);
                    transitionInfo.transitionVector_srcFace.Normalize();

                    // angle is the change in centre distance when both faces are pushed 0.1 back
                    // along their forward axes; findAdjacentFaces prefers lower values.
                    float previousDist = (transitionInfo.destface.transform.position - srcFace.transform.position).magnitude;
                    float newDist = (transitionInfo.destface.transform.position - transitionInfo.destface.transform.forward*0.1f - (srcFace.transform.position - srcFace.transform.forward * 0.1f)).magnitude;
                    transitionInfo.angle = newDist - previousDist;
                    return true;
                }
                continue;
            }
        }
        return false;
    }

    /// <summary>
    /// Wraps radians into [-π, π] by whole turns, looping once per turn for large inputs.
    /// </summary>
    public static float minimumAngle(float a)
    {
        while (a < -Mathf.PI)
        {
            a += 2.0f * Mathf.PI;
        }
        while (a > +Mathf.PI)
        {
            a -= 2.0f * Mathf.PI;
        }
        return a;
    }
    /// <summary>
    /// Degree version of the same wrap: 530 becomes 170, and -190 becomes 170.
    /// </summary>
    public static float minimumAngleDegrees(float a)
    {
        while (a < -180f)
        {
            a += 360f;
        }
        while (a > 180f)
        {
            a -= 360f;
        }
        return a;
    }

    /// <summary>
    /// Returns the link whose neighbour is face, checking left, right, top and bottom in that
    /// order. When none matches it returns an empty link with a null destface.
    /// </summary>
    public TRANSITION_INFO getTransitionInfoForFace(Face face)
    {
        if (transitionInfoLeft.destface == face)
        {
            return transitionInfoLeft;
        }
        if (transitionInfoRight.destface == face)
        {
            return transitionInfoRight;
        }
        if (transitionInfoTop.destface == face)
        {
            return transitionInfoTop;
        }
        if (transitionInfoBottom.destface == face)
        {
            return transitionInfoBottom;
        }

        return new TRANSITION_INFO() { destface = null };
    }

    /// <summary>
    /// Rebuilds all four links from scratch by testing every level face within a squared distance
    /// of 101 of this one. A candidate with this face's parent fills an edge only if that edge is
    /// still unfilled. A candidate with another parent fills an empty edge, replaces a same-parent
    /// link, or replaces another link when its angle is lower or equal. A crushed face links to
    /// nothing.
    /// </summary>
    public void findAdjacentFaces()
    {
        Transform thisCube = gameObject.transform.parent;

        bool leftFound = false;
        bool rightFound = false;
        bool topFound = false;
        bool bottomFound = false;
        leftFound = false;
        rightFound = false;
        topFound = false;
        bottomFound = false;
        transitionInfoLeft = new TRANSITION_INFO();
        transitionInfoRight = new TRANSITION_INFO();
        transitionInfoTop = new TRANSITION_INFO();
        transitionInfoBottom = new TRANSITION_INFO();
        for (int i = 0; i < GameController.instance.level.faces.Count; i++)
        {
            if (GameController.instance.level.faces[i] == this)
            {
                continue;
            }
            if (GameController.instance.level.faces[i].isCrushed)
            {
                continue;
            }
            if (isCrushed)
            {
                continue;
            }

            Vector3 vecDist = GameController.instance.level.faces[i].transform.position - transform.position;
            float distSq = vecDist.sqrMagnitude;

            // A cheap squared-distance cut made before the edge comparison.
            if (distSq > 101f)
            {
                continue;
            }

            TRANSITION_INFO tmpInfo = new TRANSITION_INFO();
            // The candidate computes the match with this face as source, so side_srcFace is this
            // face's edge and destface is the candidate.
            if (GameController.instance.level.faces[i].calculateTransitionInfo(this, ref tmpInfo))
            {
                if (tmpInfo.side_srcFace == EDGE.LEFT)
                {
                    if (thisCube == GameController.instance.level.faces[i].gameObject.transform.parent)
                    {
                        if (!leftFound)
                        {
                            transitionInfoLeft = tmpInfo;
                            leftFound = true;
                        }
                    }
                    else if (transitionInfoLeft.destface == null)
                    {
                        transitionInfoLeft = tmpInfo;
                        leftFound = true;
                    }
                    else if (transitionInfoLeft.destface.transform.parent == thisCube)
                    {
                        transitionInfoLeft = tmpInfo;
                        leftFound = true;
                    }
                    else if (tmpInfo.angle <= transitionInfoLeft.angle)
                    {
                        transitionInfoLeft = tmpInfo;
                        leftFound = true;
                    }
                }
                else if (tmpInfo.side_srcFace == EDGE.RIGHT)
                {
                    if (thisCube == GameController.instance.level.faces[i].gameObject.transform.parent)
                    {
                        if (!rightFound)
                        {
                            transitionInfoRight = tmpInfo;
                            rightFound = true;
                        }
                    }
                    else if (transitionInfoRight.destface == null)
                    {
                        transitionInfoRight = tmpInfo;
                        rightFound = true;
                    }
                    else if (transitionInfoRight.destface.transform.parent == thisCube)
                    {
                        transitionInfoRight = tmpInfo;
                        rightFound = true;
                    }
                    else if (tmpInfo.angle <= transitionInfoRight.angle)
                    {
                        transitionInfoRight = tmpInfo;
                        rightFound = true;
                    }
                }
                else if (tmpInfo.side_srcFace == EDGE.TOP)
                {
                    if (thisCube == GameController.instance.level.faces[i].gameObject.transform.parent)
                    {
                        if (!topFound)
                        {
                            transitionInfoTop = tmpInfo;
                            topFound = true;
                        }
                    }
                    else if (transitionInfoTop.destface == null)
                    {
                        transitionInfoTop = tmpInfo;
                        topFound = true;
                    }
                    else if (transitionInfoTop.destface.transform.parent == thisCube)
                    {
                        transitionInfoTop = tmpInfo;
                        topFound = true;
                    }
                    else if (tmpInfo.angle <= transitionInfoTop.angle)
                    {
                        transitionInfoTop = tmpInfo;
                        topFound = true;
                    }
                }
                else if (tmpInfo.side_srcFace == EDGE.BOTTOM)
                {
                    if (thisCube == GameController.instance.level.faces[i].gameObject.transform.parent)
                    {
                        if (!bottomFound)
                        {
                            transitionInfoBottom = tmpInfo;
                            bottomFound = true;
                        }
                    }
                    else if (transitionInfoBottom.destface == null)
                    {
                        transitionInfoBottom = tmpInfo;
                        bottomFound = true;
                    }
                    else if (transitionInfoBottom.destface.transform.parent == thisCube)
                    {
                        transitionInfoBottom = tmpInfo;
                        bottomFound = true;
                    }
                    else if (tmpInfo.angle <= transitionInfoBottom.angle)
                    {
                        transitionInfoBottom = tmpInfo;
                        bottomFound = true;
                    }
                }
                continue;
            }
        }
    }

    /// <summary>
    /// Returns the neighbour across the given edge, or null for NONE or an unlinked edge.
    /// </summary>
    public Face getAdjacentFace(EDGE side)
    {
        if (side == EDGE.LEFT)
        {
            return transitionInfoLeft.destface;
        }

        if (side == EDGE.RIGHT)
        {
            return transitionInfoRight.destface;
        }

        if (side == EDGE.TOP)
        {
            return transitionInfoTop.destface;
        }

        if (side == EDGE.BOTTOM)
        {
            return transitionInfoBottom.destface;
        }

        return null;
    }

    /// <summary>
    /// Reports which edge a position lies beyond, in coordinates centred on the face with half-size
    /// quadScale / 2; a point inside or on the border gives NONE. Edges are tested left, right,
    /// top, bottom, so (-6, 6) at a quadScale of 10 reports LEFT.
    /// </summary>
    public EDGE isInside(Vector3 pos)
    {
        if (pos.x < -quadScale / 2.0f)
        {
            return EDGE.LEFT;
        }

        if (pos.x > quadScale / 2.0f)
        {
            return EDGE.RIGHT;
        }

        if (pos.y > quadScale / 2.0f)
        {
            return EDGE.TOP;
        }

        if (pos.y < -quadScale / 2.0f)
        {
            return EDGE.BOTTOM;
        }

        return EDGE.NONE;
    }

    /// <summary>
    /// Compares the unit normals of the two faces, each built from the cross product of two
    /// logicVertices edges taken to world space. Returns true when the normals differ by less than
    /// 0.1 in length. Only orientation is compared, so parallel faces in different places also
    /// match.
    /// </summary>
    public bool isOnSamePlane(Face face)
    {
        Vector3 v1 = new Vector3(logicVertices[0].x, logicVertices[0].y);
        Vector3 v2 = new Vector3(logicVertices[3].x, logicVertices[3].y);
        Vector3 v3 = new Vector3(logicVertices[2].x, logicVertices[2].y);
        Vector3 vecA = v2 - v1;
        Vector3 vecB = v3 - v1;
        vecA = transform.TransformVector(vecA);
        vecB = transform.TransformVector(vecB);

        // For an unscaled face the local edges are (0, 1, 0) and (1, 0, 0), so the normal comes
        // out along the face's local -z in world space.
        Vector3 cross = new Vector3(vecA.y * vecB.z - vecA.z * vecB.y, vecA.z * vecB.x - vecA.x * vecB.z, vecA.x * vecB.y - vecA.y * vecB.x);
        cross.Normalize();

        v1 = new Vector3(logicVertices[0].x, logicVertices[0].y);
        v2 = new Vector3(logicVertices[3].x, logicVertices[3].y);
        v3 = new Vector3(logicVertices[2].x, logicVertices[2].y);
        vecA = v2 - v1;
        vecB = v3 - v1;
        
        
        vecA = face.transform.TransformVector(vecA);
        vecB = face.transform.TransformVector(vecB);

        Vector3 crossTmp = new Vector3(vecA.y * vecB.z - vecA.z * vecB.y, vecA.z * vecB.x - vecA.x * vecB.z, vecA.x * vecB.y - vecA.y * vecB.x);
        crossTmp.Normalize();

        if ((cross - crossTmp).sqrMagnitude < 0.01f)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true when the two centres are close, with squared distance below 0.03 × AR_SCALE,
    /// and this face's first corner coincides with any corner of other, within a squared distance
    /// of (0.03 × AR_SCALE)².
    /// </summary>
    public bool isContainedInside(Face other)
    {
		if ((transform.position - other.transform.position).sqrMagnitude < 0.03f * GameController.instance.level.AR_SCALE) {
            Vector3 pt1 = transform.TransformPoint(logicVertices[0]);
            for (int i = 0; i < 4; i++)
            {
                Vector3 pt2 = other.transform.TransformPoint(logicVertices[i]);
				if ((pt2 - pt1).sqrMagnitude < 0.0009f * GameController.instance.level.AR_SCALE * GameController.instance.level.AR_SCALE)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Projects pt onto the line through end1 and end2. along is the fraction of the way from end1,
    /// clamped to the segment unless allowOutside is set. end1 and end2 must differ, otherwise the
    /// division is by zero. pt (2, 5) on (0, 0)–(4, 0) gives along 0.5 and the point (2, 0).
    /// </summary>
    public static Vector2 closestPointToLine(Vector2 pt, Vector2 end1, Vector2 end2, bool allowOutside = false)
    {
        Vector2 difference = end2 - end1;

        float along = dotProd(pt - end1, end2 - end1) / difference.sqrMagnitude;

        if (!allowOutside)
        {
            if (along < 0)
            {
                along = 0;
            }
            if (along > 1)
            {
                along = 1;
            }
        }

        Vector2 onLine = lerp(end1, end2, along);
        return onLine;
    }

    /// <summary>
    /// Uses only x and y; z is ignored.
    /// </summary>
    public static float dotProd(Vector3 v1, Vector3 v2)
    {
        return v1.x * v2.x + v1.y * v2.y;
    }

    public static Vector3 lerp(Vector3 v1, Vector3 v2, float along)
    {
        return v1 + (v2 - v1) * along;
    }

    /// <summary>
    /// Full three-component dot product, as used for the facing test in
    /// checkBackgroundEdgesForSide.
    /// </summary>
    public static float dotProd3D(Vector3 v1, Vector3 v2)
    {
        return v1.x * v2.x + v1.y * v2.y + v1.z * v2.z;
    }
    #endregion Methods
}
