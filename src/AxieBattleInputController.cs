/*
 * Runs one side of the battle board each frame, either reading the mouse for a person or playing
 * as the computer. Update acts only while isActive is set and board.CanAcceptInput is true. A
 * human side goes through WaitForInput, SelectGem and RemoveSelection. An automatic side builds
 * per-character weight and skill maps once, looks up the current character's entry, may queue a
 * skill, then searches for a swap and plays it through a two-stage timer. Every completed swap or
 * skill cast calls SetActive(false), and some other caller must call SetActive(true) to start the
 * next turn, which also clears the stored AI move.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class to set the player input control or AI controller for a certain board state
/// </summary>
public class AxieBattleInputController : MonoBehaviour
{
    /// <summary>
    /// whether this AI will be controlled by computer
    /// </summary>
    public bool isAuto;
    /// <summary>
    /// gameobject that stops the input if there is popup
    /// </summary>
    public GameObject tipsBlocker;
    /// <summary>
    /// Checked together with tipsBlocker; while either is active the mouse is ignored entirely,
    /// including the hover cursor.
    /// </summary>
    public GameObject settingsBlocker;
    /// <summary>
    /// box to be placed on gem in input control
    /// </summary>
    public GameObject cursorBox;
    /// <summary>
    /// box to be placed on gem in input control
    /// </summary>
    public GameObject selectedBoxRef;
    /// <summary>
    /// reference to the board state that is controlled by this controller
    /// </summary>
    public BoardState board;
    /// <summary>
    /// event system of the ui
    /// </summary>
    public UnityEngine.EventSystems.EventSystem eventSystem;
    /// <summary>
    /// common controller for ui layer of battle scene
    /// </summary>
    public AxieBattleUIController uiController;
    /// <summary>
    /// ai type of this controller (auto means normal)
    /// </summary>
    public AIType aiType;
    /// <summary>
    /// player state that is controlled by this controller
    /// </summary>
    public PlayerState player;
    /// <summary>
    /// Dictionary of every Axie Block Multiplier according
    /// to the Block AI Type of current Axie
    /// </summary>
    public Dictionary<AxieState, int[]> axieMultiplierMap;
    /// <summary>
    /// Dictionary of Axie Skill AI Type of current Axie
    /// </summary>
    public Dictionary<AxieState, SkillAIType> axieSkillAITypeMap;
    /// <summary>
    /// Array of Axie Block Multipliers according to
    /// the gems on the board
    /// </summary>
    public int[] multiplierPerType;
    /// <summary>
    /// Axie Skill AI Type of current Axie
    /// </summary>
    public SkillAIType skillAIType;
    /// <summary>
    /// time taken for skill to animate and cast
    /// </summary>
    public float skillCastDelayTime = 1f;
    /// <summary>
    /// selection time for AI movement
    /// </summary>
    public float selectDelayTime = 2f;
    /// <summary>
    /// swapping time for AI movement
    /// </summary>
    public float swapDelayTime = 1f;
    /// <summary>
    /// box to be drawn on top of gem that is selected
    /// </summary>
    public GameObject selectedBox;
    /// <summary>
    /// reference for selected gem by player input
    /// </summary>
    public GemState selectedGem;
    /// <summary>
    /// reference for gem from in AI movement
    /// </summary>
    public GemState fromGem;
    /// <summary>
    /// reference for gem targeted in AI movement
    /// </summary>
    public GemState targetGem;
    /// <summary>
    /// true if gem is found for AI to move
    /// </summary>
    public bool isFoundMove;
    /// <summary>
    /// true if gem is found for AI to move and is in the process of moving
    /// </summary>
    public bool isPlayingMove;
    /// <summary>
    /// true if skill ot battle effect is animating in board
    /// </summary>
    public bool isPlayingSkill;
    /// <summary>
    /// current timer to be used to count down the other timers
    /// </summary>
    public float currTimer;
    /// <summary>
    /// is input active or not
    /// </summary>
    public bool isActive;
    /// <summary>
    /// raycaster for input
    /// </summary>
    public UnityEngine.UI.GraphicRaycaster raycaster;
    /// <summary>
    /// is player holding down
    /// </summary>
    public bool mouseDown;

    /// <summary>
    /// Handles hover, click-to-swap and drag-to-swap for a human side. A click with nothing
    /// selected picks a gem. A second click on an orthogonal neighbour of a different type swaps
    /// the two if the board accepts the move. Holding the button and moving onto such a neighbour
    /// swaps without a second click.
    /// </summary>
    private void WaitForInput()
    {
        if (!tipsBlocker.activeSelf && !settingsBlocker.activeSelf)
        {
            // A zero-length cast in a zero direction acts as a point test: it returns the 2D
            // collider under the mouse's world position, if there is one.
            RaycastHit2D hit = Physics2D.Raycast(new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y), Vector2.zero, 0f);
            if (hit)
            {
                if (hit.transform.GetComponent<GemState>() != null)
                {
                    // The cursor follows whichever gem is under the mouse, taking that gem's local
                    // position.
                    cursorBox.transform.localPosition = hit.transform.localPosition;
                    cursorBox.SetActive(true);
                }
                else
                {
                    cursorBox.SetActive(false);
                    // When the mouse is over something that is not a gem, the cursor is hidden and
                    // moved to a fixed position.
                    cursorBox.transform.localPosition = new Vector3(-15, -15, 0);
                }
                if (Input.GetMouseButtonDown(0))
                {
                    
                    // With a gem already selected, this click is a second click: it either
                    // completes a swap or just clears the selection, and mouseDown is not set on
                    // this path.
                    if (selectedGem != null)
                    {
                        //if on board, swap gems if possible
                        if (hit.transform.GetComponent<GemState>() != null)
                        {
                            GemState hitGem = hit.transform.GetComponent<GemState>();
                            if (board != null)
                            {
                                //hit input but not on selected box
                                if (hitGem != selectedGem)
                                {
                                    int xHit = hitGem.gemObject.xPos;
                                    int yHit = hitGem.gemObject.yPos;
                                    int xSelect = selectedGem.gemObject.xPos;
                                    int ySelect = selectedGem.gemObject.yPos;
                                    AxieGemType hitGemType = hitGem.gemObject.gemType;
                                    AxieGemType selectGemType = selectedGem.gemObject.gemType;
                                    // Orthogonal adjacency only: for a selection at (2,3), a hit
                                    // at (2,4) or (3,3) passes, while the diagonal (3,4) fails.
                                    if ((xHit == xSelect && (yHit == ySelect - 1 || yHit == ySelect + 1)) || (yHit == ySelect && (xHit == xSelect - 1 || xHit == xSelect + 1)))
                                        if (selectGemType != hitGemType)
                                            if (board.CheckValidMove(xSelect, ySelect, xHit, yHit))
                                            {
                                                // Input is switched off before the swap so no
                                                // further clicks are read while the board resolves
                                                // it; the side stays inactive until SetActive(true)
                                                // is called elsewhere.
                                                SetActive(false);
                                                board.SwapGems(selectedGem, hitGem);
                                                RemoveSelection();
                                            }
                                }
                                // Runs whether or not the swap happened, so clicking the selected
                                // gem again, a gem of the same type or a gem that is not a
                                // neighbour simply deselects.
                                RemoveSelection();
                            }

                        }
                    }
                    else
                    {
                        // Only a click that starts a new selection arms dragging; mouseDown then
                        // stays true until the button is released.
                        mouseDown = true;
                        if (hit.transform.GetComponent<GemState>() != null)
                        {
                            SelectGem(hit.transform.localPosition, hit.transform.GetComponent<GemState>());
                        }

                    }
                }
                else
                if (Input.GetMouseButtonUp(0))
                {
                    mouseDown = false;
                }
                else
                if (mouseDown)
                {
                    // Drag path with the same checks as a click, except that a drag onto an
                    // unsuitable gem keeps the selection, so the player can keep dragging toward
                    // another neighbour.
                    if (selectedGem != null)
                    {
                        //if on board, swap gems if possible
                        if (hit.transform.GetComponent<GemState>() != null)
                        {
                            GemState hitGem = hit.transform.GetComponent<GemState>();
                            if (board != null)
                            {
                                //hit input but not on selected box
                                if (hitGem != selectedGem)
                                {
                                    int xHit = hitGem.gemObject.xPos;
                                    int yHit = hitGem.gemObject.yPos;
                                    int xSelect = selectedGem.gemObject.xPos;
                                    int ySelect = selectedGem.gemObject.yPos;
                                    AxieGemType hitGemType = hitGem.gemObject.gemType;
                                    AxieGemType selectGemType = selectedGem.gemObject.gemType;
                                    if ((xHit == xSelect && (yHit == ySelect - 1 || yHit == ySelect + 1)) || (yHit == ySelect && (xHit == xSelect - 1 || xHit == xSelect + 1)))
                                        if (selectGemType != hitGemType)
                                            if (board.CheckValidMove(xSelect, ySelect, xHit, yHit))
                                            {
                                                SetActive(false);
                                                board.SwapGems(selectedGem, hitGem);
                                                RemoveSelection();
                                            }
                                }
                            }

                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Clears the selection reference and destroys the highlight box, so the next SelectGem call
    /// creates a fresh box.
    /// </summary>
    public void RemoveSelection()
    {
        selectedGem = null;
        Destroy(selectedBox);
        selectedBox = null;
    }
    /// <summary>
    /// select gem to determine move
    /// </summary>
    /// <param name="position">position of selected gem</param>
    /// <param name="gemState">reference of selected gem</param>
    private void SelectGem(Vector3 position, GemState gemState)
    {
        // Only acts when no box exists, so while a gem is selected further calls neither move the
        // box nor change selectedGem.
        if (selectedBox == null)
        {
            GameObject boardObject = board.gameObject;
            // The box is parented to the board and then placed by local position, so the given
            // position is read in the board's local space; the AI path passes grid coordinates
            // here directly.
            selectedBox = Instantiate(selectedBoxRef, boardObject.transform.position, boardObject.transform.rotation, boardObject.transform);
            selectedBox.transform.localPosition = position;
            selectedGem = gemState;
        }
    }
    /// <summary>
    /// get if this input controller is active or not
    /// </summary>
    /// <returns>true if this input controller is active or not</returns>
    public bool IsActive()
    {
        return isActive;
    }
    /// <summary>
    /// set if this input controller will be active or not
    /// </summary>
    /// <param name="isActive">wether it will be active or not</param>
    public void SetActive(bool isActive)
    {
        this.isActive = isActive;
        // Turning on clears any move the AI found on the previous turn and its skill decision, so
        // the next active frame searches again and AutoSkill decides once for this turn; turning
        // off leaves those fields as they are.
        if (isActive)
        {
            evaluatedSkillThisTurn = false;
            isFoundMove = false;
            fromGem = null;
            targetGem = null;
            isPlayingMove = false;
        }
    }

    /// <summary>
    /// priorityCalculated is cleared so the per-character maps are built on the first automatic
    /// Update after the component starts.
    /// </summary>
    private void Start()
    {
        priorityCalculated = false;
    }

    /// <summary>
    /// true if AI gets Axie skill in a turn
    /// </summary>
    public bool evaluatedSkillThisTurn;

    /// <summary>
    /// true if AI's priority has been calculated
    /// </summary>
    public bool priorityCalculated;
    void Update()
    {

        // Nothing happens while the controller is inactive, has no board, or while
        // board.CanAcceptInput is false.
        if (isActive && board != null && board.CanAcceptInput)
        {
            if (isAuto)
            {
                // CalculateAIPriority builds the maps once; GetCurrentAIPriority must follow it
                // because it reads those maps for whichever character is current this frame.
                CalculateAIPriority();
                GetCurrentAIPriority();
                AutoSkill();
                // AutoSkill calls SetActive(false) when it queues a skill, and returning here
                // keeps the AI from also searching for or playing a swap on the same turn.
                if (!isActive)
                {
                    return;
                }
                // Searching and playing are split across frames: once a search calls SetMove,
                // later frames go to AutoPlayMove, while a search that finds nothing leaves
                // isFoundMove false and retries on the next frame.
                if (!isFoundMove)
                {
                    // Easy takes the first move found by pattern matching; every other level
                    // scores all valid moves and takes the highest.
                    switch (aiType)
                    {
                        case AIType.Easy:
                            AutoFindMove();
                            break;
                        default:
                            AutoFindBestMove();
                            break;

                    }
                }
                else
                {
                    AutoPlayMove();
                }

            }
            else
            {
                // While a popup is open, the cursor is hidden and any half-made selection is
                // dropped.
                if (!uiController.isPopup)
                {
                    WaitForInput();
                }
                else
                {
                    cursorBox.SetActive(false);
                    RemoveSelection();
                }
            }

        }
        else
        {
            // Only a human side hides the cursor when it cannot act; an automatic side never shows
            // it.
            if (!isAuto)
                cursorBox.SetActive(false);
        }
    }


    /// <summary>
    /// get list of multipliers of current axie from its Dictionary
    /// </summary>
    private void GetCurrentAIPriority()
    {
        // Both lookups need the current character to have entries in both maps, and only
        // characters added by CalculateAIPriority have them.
        AxieState currAxie = player.battleController.battleState.currentAxie;
        multiplierPerType = axieMultiplierMap[currAxie];
        skillAIType = axieSkillAITypeMap[currAxie];
    }

    /// <summary>
    /// causes axie to cast skill when AI criteria meets
    /// </summary>
    private void AutoSkill()
    {
        if (!evaluatedSkillThisTurn)
        {
            // Only a character that is both skill-ready and the current character can cast; other
            // ready characters are passed over.
            foreach (AxieState state in player.axies)
            {
                if (state.skillReady)
                {
                    if (player.battleController.battleState.currentAxie.Equals(state))
                    {
                        // Immediate always casts. Random casts with one chance in two, because
                        // integer Random.Range excludes the upper bound and returns 0 or 1. Any
                        // other skill type never casts here.
                        if (skillAIType.Equals(SkillAIType.Immediate))
                        {
                            BattleEventHelper.EnqueueEvent(
                            new SkillCastEvent(state)
                            );
                            // Ending the turn after queuing the cast is what makes Update return
                            // before it looks for a swap.
                            SetActive(false);
                            break;
                        }
                        else
                        {
                            if (skillAIType.Equals(SkillAIType.Random))
                            {
                                if (Random.Range(0, 2) == 1)
                                {
                                    BattleEventHelper.EnqueueEvent(
                                    new SkillCastEvent(state)
                                    );
                                    SetActive(false);
                                    break;
                                }

                            }
                        }
                    }
                }
            }
            evaluatedSkillThisTurn = true;
        }
    }
    /// <summary>
    /// counts down the timer to select the gem and move it on the board, and after that
    /// carries out the swap
    /// </summary>
    private void AutoPlayMove()
    {
        float deltaTime = Time.deltaTime;
        currTimer -= deltaTime;
        // Two stages share currTimer. SetMove starts it at selectDelayTime; when that runs out the
        // from-gem is highlighted and the timer restarts at swapDelayTime, and when that runs out
        // too the swap is made. With the defaults of 2 and 1 seconds, the box appears two seconds
        // after the search and the swap follows one second later.
        if (!isPlayingMove)
        {
            if (currTimer <= 0)
            {
                // The highlight uses the gem's grid coordinates as its local position.
                SelectGem(new Vector3(fromGem.gemObject.xPos, fromGem.gemObject.yPos, 0), fromGem);
                isPlayingMove = true;
                currTimer = swapDelayTime;
            }
        }
        else
        {
            if (currTimer <= 0)
            {
                // The box already exists from the first stage, so this call leaves it unchanged.
                SelectGem(new Vector3(fromGem.gemObject.xPos, fromGem.gemObject.yPos, 0), fromGem);
                board.SwapGems(fromGem, targetGem);
                RemoveSelection();
                // SetActive(false) ends the AI turn; isFoundMove stays true until the next
                // SetActive(true) clears it.
                SetActive(false);
                fromGem = null;
                targetGem = null;
            }
        }
    }

    /// <summary>
    /// Sets the two Gems that will be swapped, with certain selection and swapping delay time
    /// </summary>
    /// <param name="oldGem">old gem that will be occupying the other gem</param>
    /// <param name="newGem">target gem that will be swapped</param>
    private void SetMove(GemState oldGem, GemState newGem)
    {
        // Stores the chosen pair and starts the selection delay; AutoPlayMove takes over from the
        // next frame.
        fromGem = oldGem;
        targetGem = newGem;
        isFoundMove = true;
        isPlayingMove = false;
        currTimer = selectDelayTime;
    }

    /// <summary>
    /// find a random valid move for AI
    /// </summary>
    private void AutoFindMove()
    {
        // Scans gems in list order. For each gem that is not on an edge along an axis, it looks at
        // the line of three the gem forms with its two neighbours. When two of the three match,
        // the odd one out goes to CheckGemMoves, and the first gem with any valid move ends the
        // search.
        GemState[,] gemStates = board.GetGemStatesInArray(board.gems);
        List<GemState> gemStateList = board.gems;
        int xCount = board.xCount;
        int yCount = board.yCount;
        if (gemStateList != null && gemStateList.Count > 0)
        {
            foreach (GemState gem in gemStateList)
            {
                int xPos = gem.gemObject.xPos;
                int yPos = gem.gemObject.yPos;
                AxieGemType gemType = gem.gemObject.gemType;
                // Horizontal check, skipped for the first and last column because one neighbour
                // would lie off the board.
                if (xPos > 0 && xPos < xCount - 1)
                {
                    GemState lGem = gemStates[xPos - 1, yPos];
                    AxieGemType lGemType = lGem.gemObject.gemType;
                    GemState rGem = gemStates[xPos + 1, yPos];
                    AxieGemType rGemType = rGem.gemObject.gemType;
                    // For types A A B the right gem is tried, for A B A the middle gem, and for B
                    // A A the left gem; a Rainbow counts as any type, as on the board.
                    if (lGemType == gemType || lGemType == AxieGemType.Rainbow || gemType == AxieGemType.Rainbow)
                    {
                        if (CheckGemMoves(rGem, gemStates))
                        {
                            return;
                        }
                    }
                    else if (lGemType == rGemType || lGemType == AxieGemType.Rainbow || rGemType == AxieGemType.Rainbow)
                    {
                        if (CheckGemMoves(gem, gemStates))
                        {
                            return;
                        }
                    }
                    else
                    if (gemType == rGemType || gemType == AxieGemType.Rainbow || rGemType == AxieGemType.Rainbow)
                    {
                        if (CheckGemMoves(lGem, gemStates))
                        {
                            return;
                        }
                    }
                }
                // Vertical check, with the gems above and below taking the roles of left and
                // right.
                if (yPos > 0 && yPos < yCount - 1)
                {
                    GemState uGem = gemStates[xPos, yPos + 1];
                    AxieGemType uGemType = uGem.gemObject.gemType;

                    GemState dGem = gemStates[xPos, yPos - 1];
                    AxieGemType dGemType = dGem.gemObject.gemType;


                    if (uGemType == gemType || uGemType == AxieGemType.Rainbow || gemType == AxieGemType.Rainbow)
                    {

                        if (CheckGemMoves(dGem, gemStates))
                        {
                            return;
                        }
                    }
                    else if (uGemType == dGemType || uGemType == AxieGemType.Rainbow || dGemType == AxieGemType.Rainbow)
                    {
                        if (CheckGemMoves(gem, gemStates))
                        {
                            return;
                        }
                    }
                    else
                    if (gemType == dGemType || gemType == AxieGemType.Rainbow || dGemType == AxieGemType.Rainbow)
                    {
                        if (CheckGemMoves(uGem, gemStates))
                        {
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// check move if possible- left, right, up or down to make a move
    /// </summary>
    /// <param name="currGem">gem that will be moved</param>
    /// <param name="gemArray">2D Array of Gem States in the board</param>
    /// <returns>true if move can be made</returns>
    private bool CheckGemMoves(GemState currGem, GemState[,] gemArray)
    {
        // Tries left, right, down and up in that order and commits the first direction that
        // board.CheckValidMove accepts; the direction is not tied to the pattern that picked the
        // gem. Returns false without setting a move when no direction is valid.
        int currX = currGem.gemObject.xPos;
        int currY = currGem.gemObject.yPos;
        if (currX > 0)
        {
            int newX = currX - 1;
            int newY = currY;
            if (board.CheckValidMove(currX, currY, newX, newY))
            {
                GemState newGem = gemArray[newX, newY];
                SetMove(currGem, newGem);
                return true;
            }
        }
        if (currX < board.xCount - 1)
        {
            int newX = currX + 1;
            int newY = currY;
            if (board.CheckValidMove(currX, currY, newX, newY))
            {
                GemState newGem = gemArray[newX, newY];
                SetMove(currGem, newGem);
                return true;
            }
        }
        if (currY > 0)
        {
            int newX = currX;
            int newY = currY - 1;
            if (board.CheckValidMove(currX, currY, newX, newY))
            {
                GemState newGem = gemArray[newX, newY];
                SetMove(currGem, newGem);
                return true;
            }
        }
        if (currY < board.yCount - 1)
        {
            int newX = currX;
            int newY = currY + 1;
            if (board.CheckValidMove(currX, currY, newX, newY))
            {
                GemState newGem = gemArray[newX, newY];
                SetMove(currGem, newGem);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// check all the possible gem moves from a single gem
    /// </summary>
    /// <param name="currGem">gem that will move</param>
    /// <returns>List of all the valid moves</returns>
    public List<BoardMove> CheckAllGemMoves(GemState currGem)
    {
        // Visits the same neighbours in the same order as CheckGemMoves, but collects every
        // accepted move instead of committing the first; the list is empty when the gem has no
        // valid move.
        List<BoardMove> boardMovesList = new List<BoardMove>();
        int currX = currGem.gemObject.xPos;
        int currY = currGem.gemObject.yPos;
        if (currX > 0)
        {
            int newX = currX - 1;
            int newY = currY;
            if (board.CheckValidMove(currX, currY, newX, newY))
            {
                boardMovesList.Add(new BoardMove(currX, currY, newX, newY));
            }
        }
        if (currX < board.xCount - 1)
        {
            int newX = currX + 1;
            int newY = currY;
            if (board.CheckValidMove(currX, currY, newX, newY))
            {
                boardMovesList.Add(new BoardMove(currX, currY, newX, newY));
            }
        }
        if (currY > 0)
        {
            int newX = currX;
            int newY = currY - 1;
            if (board.CheckValidMove(currX, currY, newX, newY))
            {
                boardMovesList.Add(new BoardMove(currX, currY, newX, newY));
            }
        }
        if (currY < board.yCount - 1)
        {
            int newX = currX;
            int newY = currY + 1;
            if (board.CheckValidMove(currX, currY, newX, newY))
            {
                boardMovesList.Add(new BoardMove(currX, currY, newX, newY));
            }
        }
        return boardMovesList;
    }

    /// <summary>
    /// Normal/Hard AI algorithm to find best move out of all the
    /// valid moves
    /// </summary>
    private void AutoFindBestMove()
    {
        List<GemState> gemStateList = board.gems;
        GemState[,] gemStates = board.GetGemStatesInArray(board.gems);
        if (gemStateList != null && gemStateList.Count > 0)
        {
            // Every valid move from every gem is gathered first, then each is scored.
            List<BoardMove> boardMovesList = new List<BoardMove>();
            foreach (GemState gem in gemStateList)
            {
                boardMovesList.AddRange(CheckAllGemMoves(gem));
            }
            // Starting at -1 means even a move scoring 0 is chosen, so a move is always picked
            // when the list is not empty; the strict comparison keeps the earliest move among
            // equal scores.
            int bestMoveValue = -1;
            BoardMove bestMove = null;
            foreach (BoardMove move in boardMovesList)
            {
                // The move is handed to the board before its explodedGemByType counts are scored
                // on the next line.
                board.CheckMoveResult(move);
                int moveValue = CheckBoardMoveValue(move.explodedGemByType);
                string explodedGem = "";
                foreach (int exploded in move.explodedGemByType)
                {
                    explodedGem += exploded.ToString() + ",";
                }
                if (moveValue > bestMoveValue)
                {
                    bestMove = move;
                    bestMoveValue = moveValue;

                }
            }
            if (bestMove != null)
            {
                // The move holds grid coordinates, so they are turned back into gems through the
                // array built at the start.
                GemState fromGem = gemStates[bestMove.fromX, bestMove.fromY];
                GemState toGem = gemStates[bestMove.toX, bestMove.toY];
                SetMove(fromGem, toGem);
            }
        }

    }

    /// <summary>
    /// sets AI priority of current AI
    /// </summary>
    public void CalculateAIPriority()
    {
        // Runs only once until priorityCalculated is cleared; at that point both maps are rebuilt
        // from scratch.
        if (!priorityCalculated)
        {
            axieMultiplierMap = new Dictionary<AxieState, int[]>();
            axieSkillAITypeMap = new Dictionary<AxieState, SkillAIType>();
            List<AxieState> states = player.axies;
            switch (aiType)
            {
                // Normal gives every character with hasAxie the same weights, counting exploded
                // gems of the fourth type double, and always casts skills immediately.
                case AIType.Normal:
                    foreach (AxieState state in states)
                    {
                        if (state.hasAxie)
                        {
                            int[] multiplierArray = new int[4];
                            multiplierArray = new int[] {
                            1,
                            1,
                            1,
                            2,
                            };
                            SkillAIType skillType = SkillAIType.Immediate;
                            axieMultiplierMap.Add(state, multiplierArray);
                            axieSkillAITypeMap.Add(state, skillType);
                        }
                    }
                    break;
                // Hard reads five indices per character: first from the character's own config,
                // then from the default config, and finally falls back to the default block index
                // for all four types plus the default skill index.
                case AIType.Hard:
                    foreach (AxieState state in states)
                    {
                        if (!TryReadAIPriority(state.config, out int[] priorities)
                            && !TryReadAIPriority(AxieDatabaseHelper.GetDefaultConfig(), out priorities))
                        {
                            int defaultBlockIndex = AxieDatabaseHelper.GetDefaultBlockAITypeIndex();
                            priorities = new int[] {
                                defaultBlockIndex,
                                defaultBlockIndex,
                                defaultBlockIndex,
                                defaultBlockIndex,
                                AxieDatabaseHelper.GetDefaultSkillAITypeIndex(),
                            };
                        }
                        // Each of the first four indices becomes the multiplier for the gem type
                        // at the same position in explodedGemByType.
                        int[] multiplierArray = new int[4];
                        for (int i = 0; i < multiplierArray.Length; i++)
                        {
                            multiplierArray[i] = AxieDatabaseHelper.GetBlockAITypeMultiplier(
                                AxieDatabaseHelper.GetBlockAITypeByIndex(priorities[i]));
                        }
                        SkillAIType skillType = AxieDatabaseHelper.GetSkillAITypeByIndex(priorities[4]);
                        axieMultiplierMap.Add(state, multiplierArray);
                        axieSkillAITypeMap.Add(state, skillType);
                    }
                    break;
                // Easy and any other level weight all four gem types equally and cast skills
                // immediately.
                default:
                    foreach (AxieState state in states)
                    {
                        if (state.hasAxie)
                        {
                            int[] multiplierArray = new int[4];
                            multiplierArray = new int[] {
                            1,
                            1,
                            1,
                            1,
                            };
                            SkillAIType skillType = SkillAIType.Immediate;
                            axieMultiplierMap.Add(state, multiplierArray);
                            axieSkillAITypeMap.Add(state, skillType);
                        }
                    }
                    break;

            }
            priorityCalculated = true;
        }
    }

    /// <summary>
    /// Parses a colon-separated config into four block type indices and one skill type index.
    /// Fields beyond the fifth are ignored. A null string, fewer than five fields, a non-number or
    /// an out-of-range index rejects the whole string and leaves priorities null.
    /// </summary>
    private static bool TryReadAIPriority(string config, out int[] priorities)
    {
        priorities = null;
        if (config == null)
        {
            return false;
        }
        string[] split = config.Split(':');
        if (split.Length < 5)
        {
            return false;
        }
        int blockTypeCount = AxieDatabaseHelper.GetBlockAITypeCount();
        int skillTypeCount = AxieDatabaseHelper.GetSkillAITypeCount();
        int[] values = new int[5];
        for (int i = 0; i < values.Length; i++)
        {
            // The fifth field is checked against the skill type count and the others against the
            // block type count; with three block types, a value of 3 in any of the first four
            // fields fails.
            int maxExclusive = i == 4 ? skillTypeCount : blockTypeCount;
            if (!int.TryParse(split[i], out values[i]) || values[i] < 0 || values[i] >= maxExclusive)
            {
                return false;
            }
        }
        priorities = values;
        return true;
    }

    /// <summary>
    /// return the value of the explosion multiplied according to the AI type
    /// </summary>
    /// <param name="checkExplodedByType">Integer array of number of exploded gem by their type</param>
    /// <returns>multiplied value according the axie AI type</returns>
    private int CheckBoardMoveValue(int[] checkExplodedByType)
    {
        // Weighted sum over the gem types; with multipliers 1,1,1,2 and exploded counts 3,0,0,3
        // the value is 3 + 6 = 9. The counts array must have at least as many entries as
        // multiplierPerType.
        int value =0;
        for (int i = 0; i < multiplierPerType.Length; i++)
        {
            int gemMultiplier = multiplierPerType[i];
            int gemExploded = checkExplodedByType[i];
            int gemValue = gemExploded * gemMultiplier;
            value += gemValue;
        }
        return value;
    }
}
