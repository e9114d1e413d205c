/*
 * Runs an in-game level editor. It builds a scrollable panel of tile images, raycasts the mouse to
 * a face cell, and places, deletes, grabs, moves, rotates, flips or half-tile shifts tile objects
 * there. Update reads input and sets mode flags. While a button is held, FixedUpdate picks the
 * cell under the cursor and adds, deletes or grabs there. The fields selectedFace,
 * selectedTileX/Y, selectedObject and selectedName carry the current target between calls, so
 * edits act on whatever was picked last. A separate indent mode edits the selected face's quarter
 * indents instead of tiles.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorController : MonoBehaviour
{
    public LayerMask collisionMask;

    Face selectedFace;
    /// <summary>
    /// -1 in selectedTileX means no cell is selected; addObject and deleteObject check for it.
    /// </summary>
    int selectedTileX = -1;
    int selectedTileY = -1;

    public float scrollingSpeed = 1;

    GameObject selectedObject;
    float selectedRotation;
    bool selectedFlippedX;
    /// <summary>
    /// When true, addObject reuses selectedRotation and selectedFlippedX instead of deriving a
    /// rotation from the camera.
    /// </summary>
    bool copyTileFromScene = false;

    public string selectedName;

    float cameraDistanceSave;
    bool holding = false;

    public GameObject container;
    public GameObject background;
    public GameObject[] indentButtons;
    public GameObject indentBackground;

    //
    // Creating the menu of tiles for editing
    void createEditorPanel() {
        // xI is the x of the next tile's centre and yI the current row's y, in the container's
        // local units. Rows go downward, so yI only decreases.
        int xI = 15;
        int yI = 0;

        for (int i = 0; i < GameController.instance.editorSprites.Length; i++) {
            GameObject tempObject = new GameObject();
            Image tempImage = tempObject.AddComponent<Image>();
            tempObject.name = GameController.instance.editorSprites[i].name;
            tempImage.sprite = GameController.instance.editorSprites[i];
            // SetNativeSize makes the rect the sprite's pixel size, which sizes the collider and
            // the spacing before the 0.3 scale is applied.
            tempImage.SetNativeSize();
            float width = tempImage.GetComponent<RectTransform>().rect.width;
            float height = tempImage.GetComponent<RectTransform>().rect.height;

            BoxCollider2D bCol = tempObject.AddComponent<BoxCollider2D>();
            bCol.size = new Vector2(width, height);

            // Steps from the previous centre by half this tile's scaled width plus half the
            // previous one. Example: widths 100 then 200 with a gap of 15 give 15 + 30 + 15 = 60
            // between centres.
            xI += (int)((width * 0.3f) / 2f);

            xI += (int)((imgWidth_last * 0.3f) / 2f);

            tempObject.transform.SetParent(container.transform);
            tempObject.GetComponent<RectTransform>().localScale = new Vector3(0.3f, 0.3f, 1f);
            tempObject.GetComponent<RectTransform>().localPosition = new Vector3(xI, yI, 0);

            // Stamp sprites are followed by a wider gap of 60 instead of 15.
            if (GameController.instance.editorSprites[i].name.Contains("stamp")) {
                xI += 60;
            }
            else {
                xI += 15;
            }

            imgWidth_last = width;

            // check for stamps
            if (i < GameController.instance.editorSprites.Length - 1 &&
                !GameController.instance.editorSprites[i].name.Contains("stamp") &&
                GameController.instance.editorSprites[i + 1].name.Contains("stamp")) {
                // The first stamp after ordinary tiles starts a new row 260 lower, so stamps sit
                // in their own block.
                yI -= 260;
                xI = 0;
            }
            else if (xI > 480) {
                // A row wraps once xI passes 480; stamp rows drop 220 and ordinary rows drop 80.
                if (GameController.instance.editorSprites[i].name.Contains("stamp")) {
                    yI -= 220;
                }
                else {
                    yI -= 80;
                }
                xI = 0;
                // Cleared so the first tile of the new row is not pushed right by the previous
                // row's last width.
                imgWidth_last = 0;
            }

            // EditorTile reports clicks by the object's name, which was set to the sprite name
            // above.
            tempObject.AddComponent<EditorTile>();
        }
    }

    /// <summary>
    /// Static location of the start gate, read by addObject to destroy an old gate and by
    /// switchEditorMode to reshow it.
    /// </summary>
    public static Face characterStartFace;
    public static int characterStartX, characterStartY;

    /// <summary>
    /// Happens in editor only
    /// </summary>
    bool editorSliding;
    /// <summary>
    /// Last scaled mouse y, so each frame's drag moves the panel only by the change since the
    /// previous frame.
    /// </summary>
    float mouseYLast;
    /// <summary>
    /// Static so EditorStartObject can read it each physics step.
    /// </summary>
    public static bool editorMode = false;
    bool deleteMode = false;
    bool grabMode = false;
    bool indentMode = false;

    float imgWidth_last;
    void Start()
    {
        editorMode = gameObject.activeInHierarchy;
        createEditorPanel();
    }

    /// <summary>
    /// Clockwise order, so adding 1 turns 90 degrees clockwise, and getScreenDirection can rotate
    /// with modulo 4.
    /// </summary>
    public enum DIRECTION {
        UP = 0,
        RIGHT = 1,
        DOWN = 2,
        LEFT = 3
    }

    /// <summary>
    /// Quarter targeted by the indent buttons and by Z/X/C; it is updated only when the mouse is
    /// released.
    /// </summary>
    Face.QUARTER selectedQuarter;
    bool hasPressedIndentButton = false;
    void Update()
    {
        if (Input.GetMouseButtonDown(0)) {
            // holding drives placement in FixedUpdate. It is skipped while hasPressedIndentButton
            // is still set, and that flag is cleared only on release.
            if (!hasPressedIndentButton) holding = true;

            // Presses below scaled y 360 land in the tile panel, so they scroll it instead of
            // editing.
            if (getMouseScreen().y < 360)
                editorSliding = true;
            else
                editorSliding = false;
            mouseYLast = getMouseScreen().y;
        }

        // check if indent editor is open
        if (indentMode && selectedFace != null) {
            for (int i = 0; i < indentButtons.Length; i++) {
                if (indentButtons[i].GetComponent<SimpleButton>().isPressed()) {
                    // The button index is cast to INDENT_TYPE, so indentButtons must follow the
                    // enum's order.
                    selectedFace.setQuarterIndent(selectedQuarter, (Face.INDENT_TYPE)i, 0, 1f);
                    hasPressedIndentButton = true;
                    showIndentedFaces(true);
                }
            }
        }

        if (Input.GetMouseButtonUp(0)) {
            holding = false;
            editorSliding = false;
            hasPressedIndentButton = false;

            // get selected quarter when we release mouse
            if(indentMode && !isAnyIndentAreaUsed() && selectedFace != null) {
                // Splits at half of W on both axes. Tile Y grows downward (see findTileOnMouse),
                // so Y at or above the half is the bottom. Example: W 8 and tile (2,5) gives 2 < 4
                // and 5 >= 4, so BOTTOM_LEFT.
                int size = selectedFace.W;
                if (selectedTileX < (size / 2) && selectedTileY >= (size / 2))
                    selectedQuarter = Face.QUARTER.BOTTOM_LEFT;
                else if (selectedTileX < (size / 2) && selectedTileY < (size / 2))
                    selectedQuarter = Face.QUARTER.TOP_LEFT;
                else if (selectedTileX >= (size / 2) && selectedTileY < (size / 2))
                    selectedQuarter = Face.QUARTER.TOP_RIGHT;
                else if (selectedTileX >= (size / 2) && selectedTileY >= (size / 2))
                    selectedQuarter = Face.QUARTER.BOTTOM_RIGHT;
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape)) {
            // Clearing selectedName makes addObject do nothing until a panel tile is picked again.
            deselectFace();
            selectedName = string.Empty;
        }

        // While the right button is held, FixedUpdate deletes under the cursor instead of adding.
        if (Input.GetMouseButtonDown(1)) {
            holding = true;
            deleteMode = true;
        }

        if (Input.GetMouseButtonUp(1)) {
            holding = false;
            deleteMode = false;
        }

        // While G is held, a click grabs the tile under the cursor as the template for later
        // placements.
        if (Input.GetKeyDown(KeyCode.G)) {
            grabMode = true;
        }

        if (Input.GetKeyUp(KeyCode.G)) {
            grabMode = false;
        }
        
        if (Input.GetKeyDown(KeyCode.D)) {
            // WASD moves the selected tile one cell; moveObject turns the screen direction into a
            // face direction.
            moveObject(selectedTileX, selectedTileY, DIRECTION.RIGHT);
        }
        if (Input.GetKeyDown(KeyCode.A)) {
            moveObject(selectedTileX, selectedTileY, DIRECTION.LEFT);
        }
        if (Input.GetKeyDown(KeyCode.W)) {
            moveObject(selectedTileX, selectedTileY, DIRECTION.UP);
        }
        if (Input.GetKeyDown(KeyCode.S)) {
            moveObject(selectedTileX, selectedTileY, DIRECTION.DOWN);
        }

        // In indent mode Z/X/C act on the selected quarter's indent instead of the selected tile,
        // once a face is picked.
        if (Input.GetKeyDown(KeyCode.Z)) {
            if (indentMode) {
                if (selectedFace != null) selectedFace.rotateQuarterIndent(selectedQuarter, 90);
                showIndentedFaces(true);
            }
            else
                rotateObject(DIRECTION.LEFT);
        }

        if (Input.GetKeyDown(KeyCode.X)) {
            if (indentMode) {
                if (selectedFace != null) selectedFace.rotateQuarterIndent(selectedQuarter, -90);
                showIndentedFaces(true);
            }
            else
                rotateObject(DIRECTION.RIGHT);
        }

        if (Input.GetKeyDown(KeyCode.C)) {
            if (indentMode) {
                if (selectedFace != null) selectedFace.flipQuarterIndent(selectedQuarter);
                showIndentedFaces(true);
            }
            else
                flipObjectX();
        }

        // H shifts the half-tile x offset on key press; J shifts the y offset on key release.
        if (Input.GetKeyDown(KeyCode.H)) {
            moveObjectHalfTileX();
        }
        if (Input.GetKeyUp(KeyCode.J)) {
            moveObjectHalfTileY();
        }

        if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace)) {
            deleteObject();
        }

        // toggle indent mode
        if(Input.GetKeyDown(KeyCode.I)) {
            switchIndentMode();
        }

        // A drag that began in the panel scrolls it by the scaled mouse y change.
        if (holding && editorSliding) {
            container.transform.Translate(new Vector3(0, getMouseScreen().y - mouseYLast, 0));
            updateVisibleTiles();
            mouseYLast = getMouseScreen().y;
        }

        float scrollPower = Input.GetAxis("Mouse ScrollWheel");
        if (scrollPower != 0.0f) {
            // Each wheel step moves the panel 70 units times scrollingSpeed, and hidden tiles are
            // then refreshed.
            container.transform.Translate(new Vector3(0, -scrollPower * 70 * scrollingSpeed, 0));
            updateVisibleTiles();
        }
    }

    /// <summary>
    /// Scales the mouse to a 640x1136 reference so the 360 thresholds hold at any resolution. On a
    /// 1280x2272 screen, pixel y 720 becomes 360.
    /// </summary>
    Vector2 getMouseScreen() {
        Vector2 mouseScreen = Input.mousePosition;
        mouseScreen.x *= 640f / Screen.width;
        mouseScreen.y *= 1136f / Screen.height;
        return mouseScreen;
    }

    /// <summary>
    /// Hides panel tiles whose position y is above 365 and shows the rest; it runs after every
    /// scroll.
    /// </summary>
    void updateVisibleTiles() {
        foreach (Transform t in container.transform) {
            if (t.position.y > 365f) {
                t.gameObject.SetActive(false);
            }
            else
                t.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Edits repeat every physics step while a button is held, so dragging paints or erases across
    /// cells.
    /// </summary>
    void FixedUpdate()
    {
        if (holding) {
            // if any portion of the indent editor is down, it should never search for any tiles
            if (!isAnyIndentAreaUsed()) {
                // findTileOnMouse takes raw pixel coordinates and also sets selectedFace and the
                // selected cell on a hit.
                if (findTileOnMouse((int)Input.mousePosition.x, (int)Input.mousePosition.y)) {    // searches for tiles
                    // return if indent mode so it doesn't add tiles by accident
                    if (indentMode) return;

                    if (grabMode) {
                        selectedObject = selectedFace.getTile(selectedTileX, selectedTileY);
                        // An empty cell has nothing to grab.
                        if (selectedObject == null) return;
                        // Rotation and flip are stored so addObject can copy them while
                        // copyTileFromScene is set.
                        selectedRotation = selectedObject.transform.eulerAngles.z;
                        selectedFlippedX = selectedObject.transform.localScale.x == -1;
                        string name = selectedObject.name;
                        // Strips "(Clone)" and then any half-tile suffix so selectedName matches a
                        // panel name. For example, "tile_h(Clone)" becomes "tile_h" and then
                        // "tile".
                        if (name.Length >= 7 && name.Substring(name.Length - 7) == "(Clone)")
                            name = name.Substring(0, name.Length - 7);
                        // check if half position
                        if (isPositionedHalfTile(name) > 0)
                            name = name.Substring(0, name.Length - 2);
                        selectedName = name;
                        copyTileFromScene = true;
                    }
                    else {
                        // Stops panel sliding once the press lands on the level.
                        editorSliding = false;
                        if (deleteMode) {
                            deleteObject();
                        }
                        else {
                            addObject(selectedName);
                        }
                    }
                }
            }
        }
    }

    bool positionIsFree(int xT, int yT) {
        if (selectedFace.getTile(xT, yT) == null)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Matches the start gate's name with or without the instantiation suffix.
    /// </summary>
    bool isCharacterTile(string name) {
        if (name == "character_start" || name == "character_start(Clone)")
            return true;

        return false;
    }

    /// <summary>
    /// Places the object named name at the selected cell. An occupied cell is first cleared with
    /// deleteObject, unless it holds the start gate or selectedObject itself.
    /// </summary>
    void addObject(string name) {
        // if there's no selected tile, don't add anything
        if (selectedName == string.Empty)
            return;
        
        if (selectedTileX == -1)
            return;

        if (!positionIsFree(selectedTileX, selectedTileY)) {
            // start gate can never be replaced
            if (isCharacterTile(selectedFace.getTile(selectedTileX, selectedTileY).name)) {
                return;
            }

            // tile can't replace itself
            if (selectedFace.getTile(selectedTileX, selectedTileY) == selectedObject) {
                return;
            }

            deleteObject();
        }

        // The tile's width and height in cells come from GameController and go straight to
        // createObject.
        Vector2 dim = GameController.getEditorTileDimensions(name);

        float rot = 0;
        bool flipX = false;

        // copy from scene if available
        if (!copyTileFromScene) {
            // New placements are turned so the tile's up shows as screen up. The face direction
            // that appears up maps UP to 0, LEFT to 90, RIGHT to -90 and DOWN to 180 degrees.
            DIRECTION dir = getScreenDirection(selectedFace, DIRECTION.UP);

            if (dir == DIRECTION.LEFT)
                rot = 90;

            if (dir == DIRECTION.RIGHT)
                rot = -90;

            if (dir == DIRECTION.DOWN)
                rot = 180;
        }
        else {
            rot = selectedRotation;
            flipX = selectedFlippedX;
        }

        // destroy start gate
        if(isCharacterTile(name) && characterStartFace != null) {
            Destroy(characterStartFace.getTile(characterStartX, characterStartY));
        }

        selectedFace.createObject(name, selectedTileX, selectedTileY, (int)dim.x, (int)dim.y, rot, flipX, true, false, false);

        // The new object becomes the selection, so WASD, Z/X/C and H/J act on it.
        selectedObject = selectedFace.getTile(selectedTileX, selectedTileY);
    }

    /// <summary>
    /// Finds which face direction appears as dir on screen. It projects vertices 0, 3 and 1 to
    /// screen space, with vec1 from 0 to 3 and vec2 from 3 to 1. If vec1 is more vertical than
    /// vec2, the face is upright or inverted: the sign of vec1.y and the camera side pick offset 0
    /// or 2. Otherwise the sign of vec1.x picks 3 or 1. The result is (dir + offset) mod 4, so
    /// RIGHT (1) with offset 3 gives 0, UP.
    /// </summary>
    public static DIRECTION getScreenDirection(Face face, DIRECTION dir) {
        Vector3[] vertices = face.logicVertices;
        Vector3 fourthPointWorld = new Vector3(vertices[0].x, vertices[0].y, vertices[0].z);
        Vector3 firstPointWorld = new Vector3(vertices[3].x, vertices[3].y, vertices[3].z);

        fourthPointWorld = face.transform.TransformPoint(fourthPointWorld);
        firstPointWorld = face.transform.TransformPoint(firstPointWorld);

        Vector3 thirdPointWorld = new Vector3(vertices[3].x, vertices[3].y, vertices[3].z);
        Vector3 secondPointWorld = new Vector3(vertices[1].x, vertices[1].y, vertices[1].z);

        thirdPointWorld = face.transform.TransformPoint(thirdPointWorld);
        secondPointWorld = face.transform.TransformPoint(secondPointWorld);

        Vector3 fourthPointScreen = Camera.main.WorldToScreenPoint(fourthPointWorld);
        Vector3 firstPointScreen = Camera.main.WorldToScreenPoint(firstPointWorld);
        Vector3 thirdPointScreen = Camera.main.WorldToScreenPoint(thirdPointWorld);
        Vector3 secondPointScreen = Camera.main.WorldToScreenPoint(secondPointWorld);
        
        Vector3 vec1 = firstPointScreen - fourthPointScreen;
        Vector3 vec2 = secondPointScreen - thirdPointScreen;

        int adding = 0;

        if (Mathf.Abs(vec2.y) < Mathf.Abs(vec1.y)) {
            // if camera is behind maze
            if (face.transform.InverseTransformPoint(Camera.main.transform.position).z < 0) {
                if (vec1.y > 0) {
                    adding = 0;
                }
                else {
                    adding = 2;
                }
            }
            else {
                // The camera is in front of the face, so each sign takes the opposite offset from
                // the behind case.
                if (vec1.y > 0) {
                    adding = 2;
                }
                else {
                    adding = 0;
                }
            }
        }
        else {
            if (vec1.x > 0) {
                adding = 3;
            }
            else {
                adding = 1;
            }
        }

        int g = (int)dir;
        g += adding;
        g %= 4;

        return (DIRECTION)g;
    }

    /// <summary>
    /// Half-tile offsets live in name suffixes: _h is x, _j is y and _k is both. This toggles x:
    /// none becomes _h and back, _j becomes _k and back, with a 5/8 shift in local x. New names are
    /// built from selectedName, so it must be the object's base name.
    /// </summary>
    void moveObjectHalfTileX() {
        if(selectedFace != null && selectedObject != null) {
            if(isPositionedHalfTile(selectedObject.name) == 1) {
                selectedObject.transform.localPosition -= new Vector3(5f / 8f, 0, 0);
                selectedObject.name = selectedName;
            }
            else if(isPositionedHalfTile(selectedObject.name) == 3) {
                selectedObject.transform.localPosition -= new Vector3(5f / 8f, 0, 0);
                selectedObject.name = selectedName + "_j";
            }
            else {
                selectedObject.transform.localPosition += new Vector3(5f / 8f, 0, 0);
                if (isPositionedHalfTile(selectedObject.name) == 2)
                    selectedObject.name = selectedName + "_k";
                else
                    selectedObject.name = selectedName + "_h";
            }
        }
    }

    /// <summary>
    /// Toggles the y offset the same way: none becomes _j and back, _h becomes _k and back.
    /// </summary>
    void moveObjectHalfTileY() {
        if (selectedFace != null && selectedObject != null) {
            if (isPositionedHalfTile(selectedObject.name) == 2) {
                selectedObject.transform.localPosition -= new Vector3(0, 5f / 8f, 0);
                selectedObject.name = selectedName;
            }
            else if (isPositionedHalfTile(selectedObject.name) == 3) {
                selectedObject.transform.localPosition -= new Vector3(0, 5f / 8f, 0);
                selectedObject.name = selectedName + "_h";
            }
            else {
                selectedObject.transform.localPosition += new Vector3(0, 5f / 8f, 0);
                if (isPositionedHalfTile(selectedObject.name) == 1)
                    selectedObject.name = selectedName + "_k";
                else
                    selectedObject.name = selectedName + "_j";
            }
        }
    }

    /// <summary>
    /// Reads the last two characters: 1 for _h, 2 for _j, 3 for _k, 0 otherwise.
    /// </summary>
    int isPositionedHalfTile(string name) {
        if (name.Substring(name.Length - 2) == "_h")
            return 1;
        else if (name.Substring(name.Length - 2) == "_j")
            return 2;
        else if (name.Substring(name.Length - 2) == "_k")
            return 3;

        return 0;
    }

    /// <summary>
    /// Moves selectedObject one cell in the screen direction, updating the face grid and shifting
    /// the transform by Face.tileSizeInMeters. A selected start gate is never moved.
    /// </summary>
    void moveObject(int tileX, int tileY, DIRECTION dir) {
        if (isCharacterTile(selectedName))
            return;

        if (selectedFace != null && selectedObject != null) {
            // face direction modifier (world space -> screen space)
            dir = getScreenDirection(selectedFace, dir);

            // up/right
            if (dir == DIRECTION.RIGHT && tileX < 7) {
                // Bounds are fixed at 0..7. The target cell is selected first so deleteObject
                // clears what is there. If that fails on a start gate, the old cell is restored
                // and nothing moves.
                selectedTileX++;
                if (!positionIsFree(selectedTileX, selectedTileY)) {
                    if (!deleteObject()) {
                        selectedTileX = tileX;
                        selectedTileY = tileY;
                        return;
                    }
                }
                selectedFace.setTile(selectedTileX, selectedTileY, selectedFace.getTile(tileX, tileY));
                selectedFace.setTile(tileX, tileY, null);
                selectedObject.transform.localPosition += new Vector3(Face.tileSizeInMeters, 0, 0);
            }

            // down/right
            if (dir == DIRECTION.DOWN && tileY < 7) {
                selectedTileY++;
                if (!positionIsFree(selectedTileX, selectedTileY)) {
                    if (!deleteObject()) {
                        selectedTileX = tileX;
                        selectedTileY = tileY;
                        return;
                    }
                }
                selectedFace.setTile(selectedTileX, selectedTileY, selectedFace.getTile(tileX, tileY));
                selectedFace.setTile(tileX, tileY, null);
                // Tile Y grows downward, so a DOWN step lowers local y.
                selectedObject.transform.localPosition += new Vector3(0, -Face.tileSizeInMeters, 0);
            }

            // down/left
            if (dir == DIRECTION.LEFT && tileX > 0) {
                selectedTileX--;
                if (!positionIsFree(selectedTileX, selectedTileY)) {
                    if (!deleteObject()) {
                        selectedTileX = tileX;
                        selectedTileY = tileY;
                        return;
                    }
                }
                selectedFace.setTile(selectedTileX, selectedTileY, selectedFace.getTile(tileX, tileY));
                selectedFace.setTile(tileX, tileY, null);
                selectedObject.transform.localPosition += new Vector3(-Face.tileSizeInMeters, 0, 0);
            }

            // up/left
            if (dir == DIRECTION.UP && tileY > 0) {
                selectedTileY--;
                if (!positionIsFree(selectedTileX, selectedTileY)) {
                    if (!deleteObject()) {
                        selectedTileX = tileX;
                        selectedTileY = tileY;
                        return;
                    }
                }
                selectedFace.setTile(selectedTileX, selectedTileY, selectedFace.getTile(tileX, tileY));
                selectedFace.setTile(tileX, tileY, null);
                selectedObject.transform.localPosition += new Vector3(0, Face.tileSizeInMeters, 0);
            }
        }
    }

    /// <summary>
    /// Turns 90 degrees about z from the current angle. It then stores rotation and flip and sets
    /// copyTileFromScene, so later placements copy this orientation.
    /// </summary>
    void rotateObject(DIRECTION dir) {
        if (selectedObject != null) {
            if (dir == DIRECTION.RIGHT) {
                Quaternion rot = Quaternion.Euler(new Vector3(0, 0, selectedObject.transform.eulerAngles.z - 90));
                selectedObject.transform.localRotation = rot;
            }

            if (dir == DIRECTION.LEFT) {
                Quaternion rot = Quaternion.Euler(new Vector3(0, 0, selectedObject.transform.eulerAngles.z + 90));
                selectedObject.transform.localRotation = rot;
            }

            selectedRotation = selectedObject.transform.eulerAngles.z;
            selectedFlippedX = selectedObject.transform.localScale.x == -1;
            copyTileFromScene = true;
        }
    }

    /// <summary>
    /// Negates the x scale; the tile counts as flipped only when the scale is exactly -1.
    /// </summary>
    void flipObjectX() {
        if (selectedObject != null) {
            Vector3 sc = selectedObject.transform.localScale;
            sc.x *= -1;
            selectedObject.transform.localScale = sc;

            selectedRotation = selectedObject.transform.eulerAngles.z;
            selectedFlippedX = sc.x == -1;
            copyTileFromScene = true;
        }
    }

    // returns true if tile was deleted
    bool deleteObject() {
        // Fails when no face or cell is selected, the cell is empty, or it holds the start gate.
        if (selectedFace != null && selectedTileX != -1 && selectedFace.getTile(selectedTileX, selectedTileY) != null) {
            GameObject tile = selectedFace.getTile(selectedTileX, selectedTileY);

            if (isCharacterTile(tile.name))
                return false;

            // Unity defers Destroy to the end of the frame, so the tile's components are still
            // readable below.
            Destroy(tile);
            selectedFace.setTile(selectedTileX, selectedTileY, null);

            // destroy linked trigger objects as well
            if (tile.GetComponent<EditorStartObject>() != null) {
                Destroy(tile.GetComponent<EditorStartObject>().refObject);
            }
            if (tile.GetComponent<BladePathTile>() != null) {
                Destroy(tile.GetComponent<BladePathTile>().blade_go);
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// deselectFace resets the cell to -1, so the caller has to set the cell afterwards, as
    /// findTileOnMouse does.
    /// </summary>
    void selectFace(Face face) {
        if (selectedFace != null) {
            deselectFace();
        }
        selectedFace = face;
    }

    void deselectFace() {
        selectedFace = null; selectedTileX = -1; selectedTileY = -1;
    }

    bool findTileOnMouse(int x, int y) {
        // can't place tiles in the menu
        if (getMouseScreen().y < 360f)
            return false;

        Camera cam = Camera.main;
        Ray ray = cam.ScreenPointToRay(new Vector3(x, y, 0));
        RaycastHit hit;

        // Casts up to 100 units against collisionMask. The hit collider's parent carries the Face.
        bool searchHit = Physics.Raycast(ray.origin, ray.direction, out hit, 100, collisionMask);

        if (searchHit) {
            GameObject searchFace = hit.collider.gameObject.transform.parent.gameObject;
            selectFace(searchFace.GetComponent<Face>());

            Vector3 hitPoint = hit.point;

            hitPoint = searchFace.transform.InverseTransformPoint(hitPoint);

            // Shifts the local hit point by half quadScale so (0,0) sits at a corner of the face
            // rather than its centre.
            hitPoint += new Vector3(selectedFace.quadScale / 2f, selectedFace.quadScale / 2f, 0);

            // The column comes from x. The row is flipped so Y 0 is the top: with W 8 and
            // hitPoint.y / tileSize = 1.4, Y = 8 - 1 - 1 = 6.
            selectedTileX = (int)(hitPoint.x / Face.tileSizeInMeters);
            selectedTileY = searchFace.GetComponent<Face>().W - 1 - (int)(hitPoint.y / Face.tileSizeInMeters);

            // Clamps into the grid, since hits at the very edge can fall one cell outside.
            if (selectedTileX > searchFace.GetComponent<Face>().W - 1)
                selectedTileX = searchFace.GetComponent<Face>().W - 1;
            if (selectedTileX < 0)
                selectedTileX = 0;
            if (selectedTileY > searchFace.GetComponent<Face>().H - 1)
                selectedTileY = searchFace.GetComponent<Face>().H - 1;
            if (selectedTileY < 0)
                selectedTileY = 0;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Called by EditorTile. It clears selectedObject and copyTileFromScene so new placements use
    /// the screen-up rotation rather than a grabbed template.
    /// </summary>
    public void selectTileFromPanel(string name) {
        selectedName = name;
        selectedObject = null;
        copyTileFromScene = false;
    }

    public void switchEditorMode() {
        // editorMode is the opposite of the current active state, read before any toggling.
        editorMode = !gameObject.activeInHierarchy;
        if (!editorMode) {
            gameObject.SetActive(false);
            container.SetActive(false);
            background.SetActive(false);
            // Leaving the editor shows the shard counter, restores character collisions and
            // restores the camera distance saved on entry.
            GameController.instance.UI_shardCounter.gameObject.SetActive(true);
            GameController.instance.character.switchCollisions(true);
            GameController.instance.character.setConstraints();
            Camera.main.GetComponent<CameraController>().cameraLevelSettings.distance = cameraDistanceSave;

            selectedFace = null;
        }
        else {
            gameObject.SetActive(true);
            container.SetActive(true);
            background.SetActive(true);
            GameController.instance.UI_shardCounter.gameObject.SetActive(false);
            // Entering the editor reshows and resets the start gate, turns off character
            // collisions and saves the camera distance for the way out.
            if (characterStartFace != null) {
                GameObject tempStart = characterStartFace.getTile(characterStartX, characterStartY);
                if(tempStart != null) {
                    tempStart.SetActive(true);
                    tempStart.GetComponent<GateStart>().resetForEditor();
                }
            }
            if (GameController.instance.character != null) {
                GameController.instance.character.switchCollisions(false);
                GameController.instance.character.setConstraints();
                GameController.instance.character.setFrozen(false);
                GameController.instance.character.setVisible(true);
            }
            cameraDistanceSave = Camera.main.GetComponent<CameraController>().cameraLevelSettings.distance;
        }

        // Indent highlighting shows only when both editor mode and indent mode are on.
        showIndentedFaces(editorMode && indentMode);
        updateIndentUI();
    }

    void switchIndentMode() {
        indentMode = !indentMode;
        updateIndentUI();
        showIndentedFaces(indentMode);
    }

    void updateIndentUI() {
        for (int i = 0; i < indentButtons.Length; i++) {
            indentButtons[i].SetActive(indentMode);
        }
        indentBackground.SetActive(indentMode);

        // Entering indent mode clears selectedFace, so the next click picks a face and quarter
        // fresh.
        if (indentMode) selectedFace = null;
    }

    /// <summary>
    /// For each face, a quarter is highlighted only when show is true and its indent is not
    /// QUARTER_QUAD. Passing false clears every highlight.
    /// </summary>
    void showIndentedFaces(bool show) {
        for(int i = 0; i < GameController.instance.level.faces.Count; i++) {
            Face face = GameController.instance.level.faces[i];
            for (int j = 0; j < face.quads.Length; j++) {
                if (!show || face.INDENT_TL.type == Face.INDENT_TYPE.QUARTER_QUAD) {
                    face.colorIndentQuad((int)Face.QUARTER.TOP_LEFT, false);
                }
                else {
                    face.colorIndentQuad((int)Face.QUARTER.TOP_LEFT, true);
                }

                if (!show || face.INDENT_TR.type == Face.INDENT_TYPE.QUARTER_QUAD) {
                    face.colorIndentQuad((int)Face.QUARTER.TOP_RIGHT, false);
                }
                else {
                    face.colorIndentQuad((int)Face.QUARTER.TOP_RIGHT, true);
                }

                if (!show || face.INDENT_BL.type == Face.INDENT_TYPE.QUARTER_QUAD) {
                    face.colorIndentQuad((int)Face.QUARTER.BOTTOM_LEFT, false);
                }
                else {
                    face.colorIndentQuad((int)Face.QUARTER.BOTTOM_LEFT, true);
                }

                if (!show || face.INDENT_BR.type == Face.INDENT_TYPE.QUARTER_QUAD) {
                    face.colorIndentQuad((int)Face.QUARTER.BOTTOM_RIGHT, false);
                }
                else {
                    face.colorIndentQuad((int)Face.QUARTER.BOTTOM_RIGHT, true);
                }
            }
        }
    }

    /// <summary>
    /// True while the indent background or any indent button is held down. This blocks tile picking
    /// and quarter reselection.
    /// </summary>
    bool isAnyIndentAreaUsed() {
        if (indentBackground.GetComponent<SimpleButton>().isDown())
            return true;

        for(int i = 0; i < indentButtons.Length; i++) {
            if (indentButtons[i].GetComponent<SimpleButton>().isDown())
                return true;
        }

        return false;
    }
}
