/*
 * Keeps a grid of xCount by yCount physics gems and runs each turn's match cascade. SpawnGems
 * rerolls the whole board until CheckValidBoard finds no ready-made triple and at least one swap
 * that makes one. After a swap or refill, gems fall under Rigidbody2D gravity. CheckAllGemFloored
 * raises isReady once every gem reports it has landed. ExplodeGems then gathers triples and, on
 * the first step after a swap, mode and enchant blasts; it destroys them, counts holes per column
 * and turns type counts into resources and damage through ActivateGemEffects. A RestoreGemsEvent
 * drives RestoreGems to drop replacements, and the loop repeats until a step finds nothing, which
 * ends the turn or respawns a dead board. CheckMoveResult runs the same matching on detached
 * AxieGemObject data to predict a swap's yield without touching the scene.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shared flags isReady, isAnimating and postSwapExplode sequence the cascade across calls, so
/// each public step assumes the previous one ran. SetupBoardModifiers or CalculateGemSpawnCaps must
/// run before any spawn. Until then every cap is zero, Random.Range(0, 0) yields 0, and the last
/// branch of RandomizeGemPrefab catches it (0 &gt;= 0 and 0 &lt;= 0), so every non-rainbow gem
/// drawn would be index 3.
/// </summary>
public class BoardState : MonoBehaviour
{

    /// <summary>
    /// xCount is the number of columns (the x index) and yCount the number of cells per column (the
    /// y index); every grid array in this class is sized [xCount, yCount].
    /// </summary>
    public int xCount = 6, yCount = 6;

    /// <summary>
    /// These are cumulative thresholds over one integer draw, not separate odds. With gemModifiers
    /// 100, 100, 100, 40 they become 100, 200, 300 and 340, so draws 0-99 give Moon, 100-199 Star,
    /// 200-299 Sun and 300-339 Power.
    /// </summary>
    public int moonCap, starCap, sunCap, powerCap;
    /// <summary>
    /// Incremented inside RandomizeGemPrefab for every gem drawn, including gems on boards that
    /// SpawnGems later throws away in its retry loop, so they can exceed what ever reached play.
    /// </summary>
    public int totalMoon, totalStar, totalSun, totalPower, totalRainbow;
    /// <summary>
    /// Indexed 0 Moon, 1 Star, 2 Sun, 3 Power, 4 Rainbow; unlike the totals above it only counts
    /// gems of an accepted board and of refills, and this class only ever adds to it, so the array
    /// must hold at least five slots before the first spawn.
    /// </summary>
    public int[] gemStats;
    /// <summary>
    /// The live board. A complete board holds exactly xCount * yCount entries, and the cascade
    /// checks only run when the count matches; entries leave the list as they are destroyed and
    /// return as RestoreGems adds replacements.
    /// </summary>
    public List<GemState> gems;
    /// <summary>
    /// Upper bound on whole-board rerolls in SpawnGems; once it is reached the last generated board
    /// is kept even if CheckValidBoard rejected it.
    /// </summary>
    public int maxRespawn = 1000;
    /// <summary>
    /// Per-gem chance of the rainbow prefab, compared against an inclusive 0..1 float draw, so
    /// 0.005 gives roughly one rainbow per 200 spawned gems.
    /// </summary>
    public float specialGemChance = 0.005f;
    public GameObject[] gemPrefabs;
    public GameObject specialGemPrefabs;
    /// <summary>
    /// A triple matches when at least this many of its three cells are the type or rainbow. Only
    /// three cells are ever compared, so a value above 3 means no line can match.
    /// </summary>
    public int minExplode = 3;
    public bool CanAcceptInput => isReady && !isAnimating && !isEnded;
    public bool isEnded;
    /// <summary>
    /// isReady is raised by CheckAllGemFloored once every gem has landed and is consumed by
    /// ExplodeGems, which drops it before doing any work so one settle yields one explode step.
    /// </summary>
    public bool isReady;
    /// <summary>
    /// True from a spawn, swap, break or refill until a cascade step finds nothing and ends the
    /// turn, or until a respawn is queued.
    /// </summary>
    public bool isAnimating;
    /// <summary>
    /// Holes per column from the last explode step. RestoreGems spawns exactly this many gems over
    /// each column and then zeroes the array. Example: breaking three gems in column 2 and one in
    /// column 5 gives [0,0,3,0,0,1].
    /// </summary>
    public int[] explodedCountByX;
    /// <summary>
    /// Gems sitting above a broken gem in the same column; ResetFloor is called on each after the
    /// blast so they fall into the gap and CheckAllGemFloored waits for them again.
    /// </summary>
    public List<GemState> gemsToResetList;
    public List<GemState> gemsExplosionList;
    /// <summary>
    /// Plain per-type counts of broken gems, indexed 0 Moon to 3 Power; rainbow gems are never
    /// counted here.
    /// </summary>
    public int[] explodedGemByType;
    /// <summary>
    /// Extra counts for non-rainbow gems broken next to a broken rainbow gem, same indexing;
    /// ActivateGemEffects adds them to explodedGemByType.
    /// </summary>
    public int[] explodedSpecialGemByType;
    public BattleState battleState;
    /// <summary>
    /// Rainbow gems in the current blast; their number caps how many bonus counts each type can
    /// receive.
    /// </summary>
    public List<GemState> explodedSpecialGemList;
    /// <summary>
    /// Spawn weights per type, turned into the cumulative caps by CalculateGemSpawnCaps; passives
    /// are merged into it and AddPowerBlockModifiers raises the power weight.
    /// </summary>
    public BoardModifier boardModifier = new BoardModifier(100, 100, 100, 40);
    /// <summary>
    /// postSwapExplode is set by SwapGems and marks the first explode step after a player swap.
    /// That step applies mode and enchant blasts, and ActivateGemEffects triples resource gains.
    /// ActivateGemEffects and QueueBoardRespawn clear it, so later cascade steps in the same turn
    /// get neither.
    /// </summary>
    public bool postSwapExplode, postRestoreExplode;
    /// <summary>
    /// The first gem passed to SwapGems; its recorded position when ExplodeGems runs is the centre
    /// for the Slasher, Bomber and CrossSlasher blasts, and the modes skip when it is null.
    /// </summary>
    public GemState postSwapGem;
    /// <summary>
    /// True when both swapped gems share an xPos, that is a swap along the y axis; Slasher then
    /// clears the column of postSwapGem, otherwise its row.
    /// </summary>
    public bool postSwapXAxis;


    /// <summary>
    /// Read through ModeHelper on every explode step and prediction to decide which blasts apply.
    /// </summary>
    public List<ModeBaseObj> gameModes;


    public void SetGameModes(List<ModeBaseObj> gameModes)
    {
        // The caller's list is stored by reference, so later changes to it are seen here.
        this.gameModes = gameModes;
    }

    /// <summary>
    /// Puts every gem back on the same gravity scale spawning uses; each gem object is expected to
    /// carry a Rigidbody2D.
    /// </summary>
    public void UpdateGemGravity()
    {
        if (gems != null && gems.Count > 0)
        {
            foreach (GemState gem in gems)
            {
                Rigidbody2D body = gem.gameObject.GetComponent<Rigidbody2D>();
                body.gravityScale = 2f;
            }
        }
    }

    /// <summary>
    /// Builds a fresh board and starts it falling. Each attempt creates all gems inactive,
    /// validates the layout purely from gemObject data, and on rejection destroys them through
    /// ClearBoard and tries again. Counts of the accepted board are added to gemStats, and
    /// isAnimating is raised so CheckAllGemFloored starts polling. With no prefabs nothing happens,
    /// and the board and flags keep their earlier values.
    /// </summary>
    public void SpawnGems()
    {
        if (gemPrefabs != null && gemPrefabs.Length > 0)
        {
            bool isValidBoard = false;
            int count = 0;
            while (!isValidBoard)
            {
                // On the first attempt gems may be null, in which case ClearBoard does nothing and
                // the next line still provides an empty list.
                ClearBoard();
                gems = new List<GemState>();
                // x walks the columns and y their cells, so the list is built column by column.
                for (int x = 0; x < xCount; x++)
                {
                    for (int y = 0; y < yCount; y++)
                    {
                        // Let's randomize the gem prefab here
                        var gem = Instantiate(RandomizeGemPrefab(), gameObject.transform, false);
                        Rigidbody2D body = gem.GetComponent<Rigidbody2D>();
                        body.gravityScale = 2f;
                        // Each gem starts above the board at yCount + y * 4 + 4, so with yCount
                        // 6 column cells start at heights 10, 14, up to 30; the spacing of 4 keeps
                        // them landing in order.
                        gem.transform.localPosition = new Vector3(x, yCount + (y * 4 + 4), 0);
                        GemState gem_state = gem.GetComponent<GemState>();
                        // Grid coordinates are written directly from the loop, so validation can
                        // run before anything has fallen.
                        gem_state.gemObject.xPos = x;
                        gem_state.gemObject.yPos = y;
                        gem_state.SetActive(true);
                        gems.Add(gem_state);
                        // Kept inactive so rejected attempts never fall or collide while
                        // CheckValidBoard inspects them.
                        gem.SetActive(false);
                    }
                }
                // Check if the board is valid
                isValidBoard = CheckValidBoard();
                count++;
                // Gives up after maxRespawn attempts and keeps the current board as it is.
                if (count >= maxRespawn)
                {
                    break;
                }
            }
            int moonCount = 0, starCount = 0, sunCount = 0, powerCount = 0, rainbowCount = 0;
            foreach (GemState gem in gems)
            {
                // Only the accepted board is switched on, which starts its fall.
                gem.gameObject.SetActive(true);
                if (gem.gemObject.gemType.Equals(AxieGemType.Moon))
                {
                    moonCount++;
                }
                else if (gem.gemObject.gemType.Equals(AxieGemType.Star))
                {
                    starCount++;
                }
                else if (gem.gemObject.gemType.Equals(AxieGemType.Sun))
                {
                    sunCount++;
                }
                else if (gem.gemObject.gemType.Equals(AxieGemType.Power))
                {
                    powerCount++;
                }
                else if (gem.gemObject.gemType.Equals(AxieGemType.Rainbow))
                {
                    rainbowCount++;
                }
            }
            gemStats[0] += moonCount;
            gemStats[1] += starCount;
            gemStats[2] += sunCount;
            gemStats[3] += powerCount;
            gemStats[4] += rainbowCount;
            // With isAnimating set and isReady false from ClearBoard, CheckAllGemFloored begins
            // reporting once every gem has landed.
            isAnimating = true;
        }
    }

    /// <summary>
    /// Destroys every gem object and resets the per-step lists and column counts. When gems is null
    /// the method does nothing at all, so the other lists keep whatever they held.
    /// </summary>
    public void ClearBoard()
    {
        if (gems != null)
        {
            foreach (GemState gem in gems)
            {
                if (gem != null)
                {
                    Destroy(gem.gameObject);
                }
            }
            gems = new List<GemState>();
            gemsToResetList = new List<GemState>();
            gemsExplosionList = new List<GemState>();
            explodedCountByX = new int[xCount];
            isReady = false;
        }
    }

    /// <summary>
    /// Moves the two gems' transforms into each other's places and marks the next explode step as a
    /// post-swap step. This method does not write xPos or yPos and does not check that the cells
    /// are adjacent. ResetFloor on both makes CheckAllGemFloored wait for them to settle before
    /// ExplodeGems runs.
    /// </summary>
    public void SwapGems(GemState gem1, GemState gem2)
    {
        isAnimating = true;
        isReady = false;
        postSwapExplode = true;
        postSwapGem = gem1;

        // The same xPos means the gems sit in one column, so the swap runs along y.
        if (gem1.gemObject.xPos == gem2.gemObject.xPos)
        {
            postSwapXAxis = true;
        }
        else
        {
            postSwapXAxis = false;
        }

        int gem1X = gem1.gemObject.xPos;
        int gem1Y = gem1.gemObject.yPos;
        int gem2X = gem2.gemObject.xPos;
        int gem2Y = gem2.gemObject.yPos;
        gem1.transform.localPosition = new Vector3(gem2X, gem2Y, 0);
        gem2.transform.localPosition = new Vector3(gem1X, gem1Y, 0);
        gem1.ResetFloor();
        gem2.ResetFloor();
    }

    /// <summary>
    /// Breaks random gems on request, outside the match flow. The modifier's four counts say how
    /// many Moon, Star, Sun and Power gems to break. It returns a BoardModifier holding how many of
    /// each were actually found, or null when none were, in which case no state changes. Breaks
    /// take the same destroy, effect and refill path as a match step, including rainbow neighbour
    /// bonuses and tripling if a swap is still pending.
    /// </summary>
    public BoardModifier BreakGems(BoardModifier modifier)
    {
        List<GemState> gemsToExplode = new List<GemState>();

        // C# evaluates arguments left to right, so selections are appended Moon, Star, Sun, Power;
        // each count is capped by what the board holds, for example a request of 5 Star with 2 on
        // the board yields 2.
        BoardModifier boardModifier = new BoardModifier(
            SelectGemsToBreak(gemsToExplode, AxieGemType.Moon, modifier.gemModifiers[0]),
            SelectGemsToBreak(gemsToExplode, AxieGemType.Star, modifier.gemModifiers[1]),
            SelectGemsToBreak(gemsToExplode, AxieGemType.Sun, modifier.gemModifiers[2]),
            SelectGemsToBreak(gemsToExplode, AxieGemType.Power, modifier.gemModifiers[3])
        );

        if (gemsToExplode.Count == 0)
        {
            return null;
        }

        isAnimating = true;
        isReady = false;

        // Built before anything is destroyed so AddGemToExplode can find the gems above each
        // target and the rainbow bonus pass can find neighbours.
        GemState[,] gemArray = GetGemStatesInArray(gems);

        gemsExplosionList = new List<GemState>();
        explodedSpecialGemList = new List<GemState>();

        foreach (GemState gem in gemsToExplode)
        {
            AddGemToExplode(gem, gemArray);
        }
        // Gems being destroyed must not also be reset, because ResetGemStatus runs after they are
        // gone.
        RemoveExplodingGemFromReset();

        explodedCountByX = new int[xCount];
        explodedGemByType = new int[4];
        explodedSpecialGemByType = new int[4];
        // Must run before the loop below, which nulls grid cells and removes gems from the
        // explosion bookkeeping view of the board.
        CalculateSpecialGemExplosion(gemArray);
        foreach (GemState gem in gemsExplosionList)
        {
            AccumulateGems(gem);
            int x = gem.gemObject.xPos;
            int y = gem.gemObject.yPos;
            gems.Remove(gem);
            // Clearing the cell keeps the local grid consistent with the shrinking gems list for
            // the rest of the loop.
            gemArray[x, y] = null;
            gem.OnExplode();
            UnityEngine.Object.Destroy(gem.gameObject);
            // Feeds RestoreGems, which refills each column by this count.
            explodedCountByX[x]++;
        }

        // Effects are queued before the gems above are released to fall.
        ActivateGemEffects();
        ResetGemStatus();

        // The refill is queued rather than run here, so effects and events already queued are
        // handled first.
        BattleEventHelper.EnqueueEvent(new RestoreGemsEvent());

        return boardModifier;
    }

    /// <summary>
    /// Moves up to requestedCount random gems of one type into selectedGems, drawing without
    /// replacement so no gem is picked twice. It returns the number actually picked; zero or
    /// negative requests return 0 without scanning. Example: requesting 5 Moon with 3 Moon on the
    /// board picks all 3 and returns 3.
    /// </summary>
    private int SelectGemsToBreak(
        List<GemState> selectedGems,
        AxieGemType gemType,
        int requestedCount
    )
    {
        if (requestedCount <= 0)
        {
            return 0;
        }

        List<GemState> candidates = GetGemArrayByType(gems, gemType);
        // Caps the loop so an index is always available; candidates shrinks by one each pass.
        int selectedCount = Mathf.Min(requestedCount, candidates.Count);

        for (int i = 0; i < selectedCount; i++)
        {
            int index = Random.Range(0, candidates.Count);
            selectedGems.Add(candidates[index]);
            candidates.RemoveAt(index);
        }

        return selectedCount;
    }

    /// <summary>
    /// Raises the power spawn weight and recomputes caps so the next spawned gems use it. Example
    /// with weights 100, 100, 100, 40 and a count of 20: powerCap goes from 340 to 360 and Power's
    /// share from 40/340 to 60/360.
    /// </summary>
    public void AddPowerBlockModifiers(int powerBlockModifierCount)
    {
        boardModifier.gemModifiers[3] += powerBlockModifierCount;
        CalculateGemSpawnCaps();
    }

    /// <summary>
    /// Folds the battle's passive modifiers into boardModifier and recomputes the caps; needed
    /// before the first spawn so the draw range is not zero.
    /// </summary>
    public void SetupBoardModifiers()
    {
        BoardModifier passiveBoardModifier = battleState.GetPassiveBoardModifiers();
        boardModifier.MergeModifier(passiveBoardModifier);
        CalculateGemSpawnCaps();
    }

    /// <summary>
    /// Each cap is the running sum of weights up to its type, giving contiguous ranges over one
    /// draw in RandomizeGemPrefab.
    /// </summary>
    public void CalculateGemSpawnCaps()
    {
        moonCap = boardModifier.gemModifiers[0];
        starCap = boardModifier.gemModifiers[0] + boardModifier.gemModifiers[1];
        sunCap = boardModifier.gemModifiers[0] + boardModifier.gemModifiers[1] + boardModifier.gemModifiers[2];
        powerCap = boardModifier.gemModifiers[0] + boardModifier.gemModifiers[1] + boardModifier.gemModifiers[2] + boardModifier.gemModifiers[3];
    }

    /// <summary>
    /// Chooses the prefab for one new gem and bumps the matching total. A rainbow roll comes first
    /// and skips the weighted draw. Otherwise an integer in 0..powerCap-1 is placed into the cap
    /// ranges. Example with caps 100, 200, 300, 340: a draw of 250 is at least 200 and below 300,
    /// so index 2 (Sun). Any draw below moonCap matches no branch and stays at index 0 (Moon).
    /// </summary>
    GameObject RandomizeGemPrefab()
    {
        // Unity's float Random.Range includes both ends, hence the <= comparison.
        float randomSpawn = Random.Range(0f, 1f);
        if (randomSpawn <= specialGemChance)
        {
            totalRainbow++;
            return specialGemPrefabs;
        }
        // The integer overload excludes the upper bound, so the draw never equals powerCap.
        int randomValue = Random.Range(0, powerCap);
        int prefabIndex = 0;
        if (randomValue >= moonCap && randomValue < starCap)
        {
            prefabIndex = 1;
            totalStar++;
        }
        else if (randomValue >= starCap && randomValue < sunCap)
        {
            prefabIndex = 2;
            totalSun++;
        }
        else if (randomValue >= sunCap && randomValue <= powerCap)
        {
            prefabIndex = 3;
            totalPower++;
        }
        if (prefabIndex == 0)
        {
            totalMoon++;
        }
        return gemPrefabs[prefabIndex];
    }

    /// <summary>
    /// Returns a new list, so callers can remove entries while drawing without disturbing gems.
    /// Random is treated as every type and copies the whole input.
    /// </summary>
    public List<GemState> GetGemArrayByType(List<GemState> gemStateList, AxieGemType gemType)
    {
        if (gemType == AxieGemType.Random)
        {
            return new List<GemState>(gemStateList);
        }
        List<GemState> returnList = new List<GemState>();
        foreach (GemState gemState in gemStateList)
        {
            if (gemState.gemObject.gemType.Equals(gemType))
            {
                returnList.Add(gemState);
            }
        }
        return returnList;
    }

    /// <summary>
    /// Places gems by their recorded xPos/yPos. Cells with no gem stay null, and a later gem
    /// claiming an occupied cell silently replaces the earlier one. Positions outside the grid
    /// throw. TryGetCompleteGemGrid is the strict variant.
    /// </summary>
    public GemState[,] GetGemStatesInArray(List<GemState> gemStateList)
    {
        GemState[,] stateArray = new GemState[xCount, yCount];
        foreach (GemState gemState in gemStateList)
        {
            stateArray[gemState.gemObject.xPos, gemState.gemObject.yPos] = gemState;
        }
        return stateArray;
    }

    /// <summary>
    /// Same placement as GetGemStatesInArray, for the detached AxieGemObject data used in
    /// predictions.
    /// </summary>
    public AxieGemObject[,] GetGemObjectsInArray(List<AxieGemObject> gemObjectList)
    {
        AxieGemObject[,] objectArray = new AxieGemObject[xCount, yCount];
        foreach (AxieGemObject gemObj in gemObjectList)
        {
            objectArray[gemObj.xPos, gemObj.yPos] = gemObj;
        }
        return objectArray;
    }

    /// <summary>
    /// Describes the board as it would be after swapping the gems at (oldX, oldY) and (newX, newY).
    /// Untouched cells reuse the live gemObject references; the two swapped cells get new objects
    /// carrying each other's type at the other's position. It returns null when the board is
    /// incomplete or either cell is empty, including when both coordinates name the same cell,
    /// since the second branch is then never reached. Adjacency is not checked.
    /// </summary>
    public List<AxieGemObject> CloneCurrentBoardList(int oldX, int oldY, int newX, int newY)
    {
        if (gems == null || gems.Count != (xCount * yCount))
        {
            return null;
        }
        List<AxieGemObject> resultList = new List<AxieGemObject>();
        AxieGemObject firstGem = null;
        AxieGemObject secondGem = null;
        foreach (GemState gemState in gems)
        {
            if (gemState.gemObject.xPos == oldX && gemState.gemObject.yPos == oldY)
            {
                firstGem = gemState.gemObject;
            }
            else if (gemState.gemObject.xPos == newX && gemState.gemObject.yPos == newY)
            {
                secondGem = gemState.gemObject;
            }
            else
            {
                resultList.Add(gemState.gemObject);
            }
        }
        if (firstGem == null || secondGem == null)
        {
            return null;
        }
        AxieGemObject swappedGem1 = new AxieGemObject(secondGem.gemType, firstGem.xPos, firstGem.yPos);
        AxieGemObject swappedGem2 = new AxieGemObject(firstGem.gemType, secondGem.xPos, secondGem.yPos);
        resultList.Add(swappedGem1);
        resultList.Add(swappedGem2);

        return resultList;
    }

    /// <summary>
    /// True when the hypothetical board has any triple at all. It scans the whole grid, not only
    /// around the swapped cells, so a triple found away from the swap also counts. When reached
    /// from CheckBoardHasValidMoves the board has no triples beforehand, so any hit comes from the
    /// swap. It is false when the clone cannot be built.
    /// </summary>
    public bool CheckValidMove(int oldX, int oldY, int newX, int newY)
    {
        List<AxieGemObject> allGemObjects = CloneCurrentBoardList(oldX, oldY, newX, newY);
        if (allGemObjects == null)
        {
            return false;
        }
        AxieGemObject[,] gemArray = GetGemObjectsInArray(allGemObjects);
        if (allGemObjects.Count > 0)
        {
            foreach (AxieGemObject tmpGem in allGemObjects)
            {
                int x = tmpGem.xPos;
                int y = tmpGem.yPos;
                AxieGemType type = tmpGem.gemType;
                // Only interior cells act as the centre of a triple. A run of four or more is
                // caught as several overlapping triples.
                if (x > 0 && x < xCount - 1)
                {
                    AxieGemObject leftGem = gemArray[x - 1, y];
                    AxieGemType leftType = leftGem.gemType;
                    AxieGemObject rightGem = gemArray[x + 1, y];
                    AxieGemType rightType = rightGem.gemType;
                    if (CheckMinMatch(leftGem, tmpGem, rightGem))
                    {
                        return true;
                    }
                }
                // The y pair reads y + 1 and y - 1; the left/right variable names are reused from
                // the x check.
                if (y > 0 && y < yCount - 1)
                {
                    AxieGemObject leftGem = gemArray[x, y + 1];
                    AxieGemType leftType = leftGem.gemType;
                    AxieGemObject rightGem = gemArray[x, y - 1];
                    AxieGemType rightType = rightGem.gemType;
                    if (CheckMinMatch(leftGem, tmpGem, rightGem))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Rejects a board that already holds a triple, then requires at least one swap that makes one.
    /// A null or empty board skips the first scan and fails in CheckBoardHasValidMoves, so it is
    /// never valid.
    /// </summary>
    public bool CheckValidBoard()
    {
        if (gems != null && gems.Count > 0)
        {
            GemState[,] gemArray = GetGemStatesInArray(gems);
            foreach (GemState gem in gems)
            {
                int x = gem.gemObject.xPos;
                int y = gem.gemObject.yPos;
                AxieGemType type = gem.gemObject.gemType;
                if (x > 0 && x < xCount - 1)
                {
                    GemState leftGem = gemArray[x - 1, y];
                    AxieGemType leftType = leftGem.gemObject.gemType;
                    GemState rightGem = gemArray[x + 1, y];
                    AxieGemType rightType = rightGem.gemObject.gemType;
                    if (CheckMinMatch(leftGem.gemObject, gem.gemObject, rightGem.gemObject))
                    {
                        return false;
                    }
                }
                if (y > 0 && y < yCount - 1)
                {
                    GemState leftGem = gemArray[x, y + 1];
                    AxieGemType leftType = leftGem.gemObject.gemType;
                    GemState rightGem = gemArray[x, y - 1];
                    AxieGemType rightType = rightGem.gemObject.gemType;
                    if (CheckMinMatch(leftGem.gemObject, gem.gemObject, rightGem.gemObject))
                    {
                        return false;
                    }
                }
            }
        }
        if (!CheckBoardHasValidMoves())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Looks for a near-match and tests swaps around it. For each interior triple, the first pair
    /// that already agrees (rainbow counting as a match) names the odd cell out, and only that
    /// cell's four swaps are tried through CheckGemMoves. Example: Moon, Moon, Star along x tries
    /// moving the Star. Moon, Star, Moon takes the second branch and tries moving the centre.
    /// Because of the else-if chain, each triple tests at most one cell.
    /// </summary>
    private bool CheckBoardHasValidMoves()
    {
        if (gems != null && gems.Count > 0)
        {
            GemState[,] gemArray = GetGemStatesInArray(gems);
            foreach (GemState gem in gems)
            {
                int x = gem.gemObject.xPos;
                int y = gem.gemObject.yPos;
                AxieGemType type = gem.gemObject.gemType;
                if (x > 0 && x < xCount - 1)
                {
                    GemState leftGem = gemArray[x - 1, y];
                    AxieGemType leftType = leftGem.gemObject.gemType;
                    GemState rightGem = gemArray[x + 1, y];
                    AxieGemType rightType = rightGem.gemObject.gemType;
                    // First pair is left and centre, so the right gem is the one to move.
                    if (leftType == type || leftType == AxieGemType.Rainbow || type == AxieGemType.Rainbow)
                    {
                        if (CheckGemMoves(rightGem.gemObject))
                        {
                            return true;
                        }
                    }
                    else if (leftType == rightType || leftType == AxieGemType.Rainbow || rightType == AxieGemType.Rainbow)
                    {
                        if (CheckGemMoves(gem.gemObject))
                        {
                            return true;
                        }
                    }
                    else if (type == rightType || type == AxieGemType.Rainbow || rightType == AxieGemType.Rainbow)
                    {
                        if (CheckGemMoves(leftGem.gemObject))
                        {
                            return true;
                        }
                    }
                }
                if (y > 0 && y < yCount - 1)
                {
                    GemState leftGem = gemArray[x, y + 1];
                    AxieGemType leftType = leftGem.gemObject.gemType;
                    GemState rightGem = gemArray[x, y - 1];
                    AxieGemType rightType = rightGem.gemObject.gemType;
                    if (leftType == type || leftType == AxieGemType.Rainbow || type == AxieGemType.Rainbow)
                    {
                        if (CheckGemMoves(rightGem.gemObject))
                        {
                            return true;
                        }
                    }
                    else if (leftType == rightType || leftType == AxieGemType.Rainbow || rightType == AxieGemType.Rainbow)
                    {
                        if (CheckGemMoves(gem.gemObject))
                        {
                            return true;
                        }
                    }
                    else if (type == rightType || type == AxieGemType.Rainbow || rightType == AxieGemType.Rainbow)
                    {
                        if (CheckGemMoves(leftGem.gemObject))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Tries swapping the gem with each in-bounds orthogonal neighbour and stops at the first swap
    /// CheckValidMove accepts. Every attempt clones and scans the full board, which makes
    /// CheckBoardHasValidMoves the costliest check here.
    /// </summary>
    private bool CheckGemMoves(AxieGemObject currGem)
    {
        int x = currGem.xPos;
        int y = currGem.yPos;
        if (x > 0)
        {
            int checkX = x - 1;
            int checkY = y;
            if (CheckValidMove(x, y, checkX, checkY))
            {
                return true;
            }
        }
        if (x < xCount - 1)
        {
            int checkX = x + 1;
            int checkY = y;
            if (CheckValidMove(x, y, checkX, checkY))
            {
                return true;
            }
        }
        if (y > 0)
        {
            int checkX = x;
            int checkY = y - 1;
            if (CheckValidMove(x, y, checkX, checkY))
            {
                return true;
            }
        }
        if (y < yCount - 1)
        {
            int checkX = x;
            int checkY = y + 1;
            if (CheckValidMove(x, y, checkX, checkY))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Rainbow is a wildcard for every type, so each type is tried in turn. Moon, Rainbow, Moon
    /// matches as Moon and three rainbows match as any type. The order only decides which test
    /// returns first, not the result.
    /// </summary>
    private bool CheckMinMatch(AxieGemObject firstGem, AxieGemObject secondGem, AxieGemObject thirdGem)
    {
        if (CheckMinMatchByGemType(firstGem, secondGem, thirdGem, AxieGemType.Power))
        {
            return true;
        }
        if (CheckMinMatchByGemType(firstGem, secondGem, thirdGem, AxieGemType.Moon))
        {
            return true;
        }
        if (CheckMinMatchByGemType(firstGem, secondGem, thirdGem, AxieGemType.Star))
        {
            return true;
        }
        if (CheckMinMatchByGemType(firstGem, secondGem, thirdGem, AxieGemType.Sun))
        {
            return true;
        }
        if (CheckMinMatchByGemType(firstGem, secondGem, thirdGem, AxieGemType.Rainbow))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Counts the cells that are this type or rainbow and compares the count with minExplode.
    /// Example with minExplode 3 and type Star: Star, Rainbow, Sun counts 2 and fails.
    /// </summary>
    private bool CheckMinMatchByGemType(AxieGemObject firstGem, AxieGemObject secondGem, AxieGemObject thirdGem, AxieGemType gemType)
    {
        int matchCount = 0;
        if (firstGem.gemType == gemType || firstGem.gemType == AxieGemType.Rainbow)
        {
            matchCount += 1;
        }
        if (secondGem.gemType == gemType || secondGem.gemType == AxieGemType.Rainbow)
        {
            matchCount += 1;
        }
        if (thirdGem.gemType == gemType || thirdGem.gemType == AxieGemType.Rainbow)
        {
            matchCount += 1;
        }
        if (matchCount >= minExplode)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Predicts what a move would break on a cloned board and writes the per-type totals into
    /// boardMove.explodedGemByType. It covers line matches, mode blasts and the primal enchant, but
    /// no cascades, and it applies no tripling. When the clone fails or nothing would break,
    /// boardMove is left untouched.
    /// </summary>
    public void CheckMoveResult(BoardMove boardMove)
    {
        List<AxieGemObject> allGemObjects = CloneCurrentBoardList(boardMove.fromX, boardMove.fromY, boardMove.toX, boardMove.toY);
        if (allGemObjects == null)
        {
            return;
        }
        AxieGemObject[,] gemArray = GetGemObjectsInArray(allGemObjects);
        if (gems != null && gems.Count > 0)
        {
            List<AxieGemObject> checkExplodedGemList = new List<AxieGemObject>();
            List<AxieGemObject> checkExplodedSpecialGemList = new List<AxieGemObject>();

            foreach (AxieGemObject tmpGem in allGemObjects)
            {
                int x = tmpGem.xPos;
                int y = tmpGem.yPos;
                AxieGemType type = tmpGem.gemType;
                if (x > 0 && x < xCount - 1)
                {
                    AxieGemObject leftGem = gemArray[x - 1, y];
                    AxieGemType leftType = leftGem.gemType;
                    AxieGemObject rightGem = gemArray[x + 1, y];
                    AxieGemType rightType = rightGem.gemType;
                    if (CheckMinMatch(leftGem, tmpGem, rightGem))
                    {
                        AddGemObjectToExplode(tmpGem, gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                        AddGemObjectToExplode(leftGem, gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                        AddGemObjectToExplode(rightGem, gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                    }
                }
                if (y > 0 && y < yCount - 1)
                {
                    AxieGemObject leftGem = gemArray[x, y + 1];
                    AxieGemType leftType = leftGem.gemType;
                    AxieGemObject rightGem = gemArray[x, y - 1];
                    AxieGemType rightType = rightGem.gemType;
                    if (CheckMinMatch(leftGem, tmpGem, rightGem))
                    {
                        AddGemObjectToExplode(tmpGem, gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                        AddGemObjectToExplode(leftGem, gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                        AddGemObjectToExplode(rightGem, gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                    }
                }
            }

            // The Slasher blast is chosen from the move itself: equal fromX and toX clears column
            // toX, otherwise row toY.
            if (ModeHelper.HasMode(gameModes, ModeType.Slasher))
            {
                if (boardMove.fromX == boardMove.toX)
                {
                    int x = boardMove.toX;
                    // The column walk is bounded by xCount, which equals yCount on the six-by-six
                    // board.
                    for (int y = 0; y < xCount; y++)
                    {
                        AxieGemObject gem = gemArray[x, y];
                        AddGemObjectToExplode(gem, gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                    }
                }
                else
                {
                    int y = boardMove.toY;
                    for (int x = 0; x < yCount; x++)
                    {
                        AxieGemObject gem = gemArray[x, y];
                        AddGemObjectToExplode(gem, gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                    }
                }
            }

            // Bomber clears the 3x3 block around the destination cell, clipped at the edges.
            // Example: a move to (0,0) takes only (0,0), (0,1), (1,0) and (1,1).
            if (ModeHelper.HasMode(gameModes, ModeType.Bomber))
            {

                int centerX = boardMove.toX;
                int centerY = boardMove.toY;
                if (centerX > 0)
                {
                    int leftX = centerX - 1;
                    if (centerY > 0)
                    {
                        int leftTopY = centerY - 1;
                        AddGemObjectToExplode(gemArray[leftX, leftTopY], gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                    }
                    AddGemObjectToExplode(gemArray[leftX, centerY], gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                    if (centerY < yCount - 1)
                    {
                        int leftBottomY = centerY + 1;
                        AddGemObjectToExplode(gemArray[leftX, leftBottomY], gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                    }
                }
                if (centerY > 0)
                {
                    int topY = centerY - 1;
                    AddGemObjectToExplode(gemArray[centerX, topY], gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                }
                AddGemObjectToExplode(gemArray[centerX, centerY], gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                if (centerY < yCount - 1)
                {
                    int bottomY = centerY + 1;
                    AddGemObjectToExplode(gemArray[centerX, bottomY], gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                }
                if (centerX < xCount - 1)
                {
                    int rightX = centerX + 1;
                    if (centerY > 0)
                    {
                        int rightTopY = centerY - 1;
                        AddGemObjectToExplode(gemArray[rightX, rightTopY], gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                    }
                    AddGemObjectToExplode(gemArray[rightX, centerY], gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                    if (centerY < yCount - 1)
                    {
                        int rightBottomY = centerY + 1;
                        AddGemObjectToExplode(gemArray[rightX, rightBottomY], gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                    }
                }
            }

            // Unlike the two blasts above, this one centres on postSwapGem rather than on the
            // move, so it applies only while a swap is pending. It takes the diagonal cells one
            // and two steps out in all four directions. Example: centre (2,2) gives (0,0), (0,4),
            // (4,0), (4,4), (1,1), (1,3), (3,1) and (3,3), but not the centre itself.
            if (ModeHelper.HasMode(gameModes, ModeType.CrossSlasher) && postSwapGem != null)
            {
                int centerX = postSwapGem.gemObject.xPos;
                int centerY = postSwapGem.gemObject.yPos;
                int leftTopX = centerX - 2;
                int leftTopY = centerY - 2;
                int topX = centerX - 1;
                int topY = centerY - 1;
                int rightTopX = centerX + 2;
                int rightTopY = centerY + 2;
                int rightX = centerX + 1;
                int rightY = centerY + 1;

                if (leftTopX >= 0)
                {
                    if (leftTopY >= 0)
                    {
                        AddGemObjectToExplode(gemArray[leftTopX, leftTopY], gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                    }
                    if (rightTopY < yCount)
                    {
                        AddGemObjectToExplode(gemArray[leftTopX, rightTopY], gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                    }
                }
                if (rightTopX < xCount)
                {
                    if (leftTopY >= 0)
                    {
                        AddGemObjectToExplode(gemArray[rightTopX, leftTopY], gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                    }
                    if (rightTopY < yCount)
                    {
                        AddGemObjectToExplode(gemArray[rightTopX, rightTopY], gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                    }
                }
                if (topX >= 0)
                {
                    if (topY >= 0)
                    {
                        AddGemObjectToExplode(gemArray[topX, topY], gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                    }
                    if (rightY < yCount)
                    {
                        AddGemObjectToExplode(gemArray[topX, rightY], gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                    }
                }
                if (rightX < xCount)
                {
                    if (topY >= 0)
                    {
                        AddGemObjectToExplode(gemArray[rightX, topY], gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                    }
                    if (rightY < yCount)
                    {
                        AddGemObjectToExplode(gemArray[rightX, rightY], gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                    }
                }
            }

            if (ModeHelper.HasMode(gameModes, ModeType.Thunderstrike) && postSwapGem != null)
            {
                // Power gems already set to break are removed first, so strikes always land on
                // fresh gems.
                List<AxieGemObject> powerGemList = GetAxieGemObjectArrayByType(allGemObjects, AxieGemType.Power);
                foreach (AxieGemObject exploded in checkExplodedGemList)
                {
                    if (exploded.gemType == AxieGemType.Power)
                    {
                        powerGemList.Remove(exploded);
                    }
                }
                // The mode factor is rounded to a whole strike count, for example 1.6 gives 2;
                // strikes stop early once no unbroken Power gem is left.
                int strikeCount = Mathf.RoundToInt(ModeHelper.GetModeFactor(gameModes, ModeType.Thunderstrike));
                for (int i = 0; i < strikeCount; i++)
                {
                    if (powerGemList.Count > 0)
                    {
                        int randomIndex = Random.Range(0, powerGemList.Count);
                        AxieGemObject gem = powerGemList[randomIndex];
                        AddGemObjectToExplode(gem, gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                        powerGemList.Remove(gem);
                    }
                }
            }

            // The current axie's primal enchant breaks factor random gems of its mapped type that
            // are not already breaking. No pending swap is required here.
            PrimalEnchantBaseObj primalEnchantBase = battleState.currentAxie.GetPrimalEnchantBase();
            if (TryGetPrimalEnchantType(primalEnchantBase, out PrimalEnchantType primalEnchantType))
            {
                AxieGemType enchantType = PrimalEnchantHelper.GetAxieGemTypeByEnchantType(primalEnchantType);
                List<AxieGemObject> gemArrayByType = GetAxieGemObjectArrayByType(allGemObjects, enchantType);
                foreach (AxieGemObject exploded in checkExplodedGemList)
                {
                    gemArrayByType.Remove(exploded);
                }
                int breakCount = Mathf.RoundToInt(primalEnchantBase.factor);
                for (int i = 0; i < breakCount; i++)
                {
                    if (gemArrayByType.Count > 0)
                    {
                        int randomIndex = Random.Range(0, gemArrayByType.Count);
                        AxieGemObject gem = gemArrayByType[randomIndex];
                        AddGemObjectToExplode(gem, gemArray, checkExplodedGemList, checkExplodedSpecialGemList);
                        gemArrayByType.Remove(gem);
                    }
                }
            }

            // The result array first receives the rainbow-neighbour bonuses, and then each broken
            // gem's own type is added on top. It ends up holding the same sum ActivateGemEffects
            // uses from its two separate arrays.
            if (checkExplodedGemList.Count > 0)
            {
                int[] checkExplodedGemByType = new int[4] { 0, 0, 0, 0 };
                CheckSpecialGemExplosion(gemArray, checkExplodedGemList, checkExplodedSpecialGemList, checkExplodedGemByType);
                foreach (AxieGemObject exploded in checkExplodedGemList)
                {
                    CheckAccumulateGems(exploded, checkExplodedGemByType);
                }
                boardMove.explodedGemByType = checkExplodedGemByType;
            }
        }
    }

    /// <summary>
    /// Detached-data twin of GetGemArrayByType; returns a new list, with Random copying every
    /// entry.
    /// </summary>
    public List<AxieGemObject> GetAxieGemObjectArrayByType(List<AxieGemObject> gemObjectList, AxieGemType gemType)
    {
        if (gemType == AxieGemType.Random)
        {
            return new List<AxieGemObject>(gemObjectList);
        }
        List<AxieGemObject> returnList = new List<AxieGemObject>();
        foreach (AxieGemObject gemObject in gemObjectList)
        {
            if (gemObject.gemType == gemType)
            {
                returnList.Add(gemObject);
            }
        }
        return returnList;
    }

    /// <summary>
    /// Adds the gem to the break list once and, if it is rainbow, to the rainbow list once. Unlike
    /// AddGemToExplode it tracks no gems above, because nothing here falls.
    /// </summary>
    public void AddGemObjectToExplode(AxieGemObject currGem, AxieGemObject[,] checkGemArray, List<AxieGemObject> checkExplodedGemList, List<AxieGemObject> checkExplodedSpecialGemList)
    {
        if (!checkExplodedGemList.Contains(currGem))
        {
            checkExplodedGemList.Add(currGem);
        }
        int x = currGem.xPos;
        int y = currGem.yPos;
        if (currGem.gemType == AxieGemType.Rainbow && !checkExplodedSpecialGemList.Contains(currGem))
        {
            checkExplodedSpecialGemList.Add(currGem);
        }
    }

    /// <summary>
    /// For each breaking rainbow gem, every orthogonal neighbour that is also breaking adds one to
    /// that neighbour's type slot, capped at the number of breaking rainbows. Example: one rainbow
    /// with breaking Moons on both sides gives Moon a bonus of 1, because the second increment
    /// fails the cap. Rainbow neighbours add nothing, since only the four plain types have slots.
    /// </summary>
    public void CheckSpecialGemExplosion(AxieGemObject[,] checkGemArray, List<AxieGemObject> checkExplodedGemList, List<AxieGemObject> checkExplodedSpecialGemList, int[] checkExplodedSpecialGemByType)
    {
        foreach (AxieGemObject gemObject in checkExplodedSpecialGemList)
        {
            int x = gemObject.xPos;
            int y = gemObject.yPos;
            if (x > 0)
            {
                AxieGemObject neighbourGem = checkGemArray[x - 1, y];
                if (checkExplodedGemList.Contains(neighbourGem))
                {
                    AddGemToCheckExplodedSpecialGemByIndex(neighbourGem, checkExplodedSpecialGemList, checkExplodedSpecialGemByType);
                }
            }
            if (x < xCount - 1)
            {
                AxieGemObject neighbourGem = checkGemArray[x + 1, y];
                if (checkExplodedGemList.Contains(neighbourGem))
                {
                    AddGemToCheckExplodedSpecialGemByIndex(neighbourGem, checkExplodedSpecialGemList, checkExplodedSpecialGemByType);
                }
            }
            if (y > 0)
            {
                AxieGemObject neighbourGem = checkGemArray[x, y - 1];
                if (checkExplodedGemList.Contains(neighbourGem))
                {
                    AddGemToCheckExplodedSpecialGemByIndex(neighbourGem, checkExplodedSpecialGemList, checkExplodedSpecialGemByType);
                }
            }
            if (y < yCount - 1)
            {
                AxieGemObject neighbourGem = checkGemArray[x, y + 1];
                if (checkExplodedGemList.Contains(neighbourGem))
                {
                    AddGemToCheckExplodedSpecialGemByIndex(neighbourGem, checkExplodedSpecialGemList, checkExplodedSpecialGemByType);
                }
            }
        }
    }

    public void AddGemToCheckExplodedSpecialGemByIndex(AxieGemObject currGem, List<AxieGemObject> checkExplodedSpecialGemList, int[] checkExplodedSpecialGemByType)
    {
        if (currGem.gemType == AxieGemType.Moon)
        {
            AddGemToCheckExplodedSpecialGemByIndex(0, checkExplodedSpecialGemList, checkExplodedSpecialGemByType);
        }
        else if (currGem.gemType == AxieGemType.Star)
        {
            AddGemToCheckExplodedSpecialGemByIndex(1, checkExplodedSpecialGemList, checkExplodedSpecialGemByType);
        }
        else if (currGem.gemType == AxieGemType.Sun)
        {
            AddGemToCheckExplodedSpecialGemByIndex(2, checkExplodedSpecialGemList, checkExplodedSpecialGemByType);
        }
        else if (currGem.gemType == AxieGemType.Power)
        {
            AddGemToCheckExplodedSpecialGemByIndex(3, checkExplodedSpecialGemList, checkExplodedSpecialGemByType);
        }
    }

    /// <summary>
    /// The cap compares a single type's bonus with the rainbow count, so each type gains at most
    /// one bonus per breaking rainbow.
    /// </summary>
    public void AddGemToCheckExplodedSpecialGemByIndex(int index, List<AxieGemObject> checkExplodedSpecialGemList, int[] checkExplodedSpecialGemByType)
    {
        if (checkExplodedSpecialGemByType[index] < checkExplodedSpecialGemList.Count)
        {
            checkExplodedSpecialGemByType[index] += 1;
        }
    }

    /// <summary>
    /// Adds one to the slot of the gem's own type; rainbow gems have no slot and add nothing.
    /// </summary>
    public void CheckAccumulateGems(AxieGemObject currGem, int[] checkExplodedGemByType)
    {
        if (currGem.gemType == AxieGemType.Moon)
        {
            checkExplodedGemByType[0] += 1;
        }
        else if (currGem.gemType == AxieGemType.Star)
        {
            checkExplodedGemByType[1] += 1;
        }
        else if (currGem.gemType == AxieGemType.Sun)
        {
            checkExplodedGemByType[2] += 1;
        }
        else if (currGem.gemType == AxieGemType.Power)
        {
            checkExplodedGemByType[3] += 1;
        }
    }

    /// <summary>
    /// Polled while a cascade is running. It succeeds only when the board is full and no gem is
    /// missing, airborne or still marked for reset. It then raises isReady and returns true.
    /// Afterwards the !isReady guard makes it return false until ExplodeGems consumes the flag, so
    /// each settle is reported once. During a refill the count is short, so it keeps returning
    /// false.
    /// </summary>
    public bool CheckAllGemFloored()
    {
        if (!isEnded && isAnimating && !isReady && gems != null && gems.Count == xCount * yCount)
        {
            foreach (GemState gem in gems)
            {
                if (gem == null || !gem.isFloored || gem.isReset)
                {
                    return false;
                }
            }
            isReady = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Runs one cascade step per settle, guarded by isReady, which it clears first. It collects
    /// every triple, adds mode and enchant blasts on the first step after a swap, destroys the
    /// result, queues effects and a refill, and returns. If nothing breaks, a board without a
    /// possible swap is respawned; otherwise the turn ends and input reopens.
    /// </summary>
    public void ExplodeGems()
    {
        if (!isEnded && isAnimating && isReady)
        {
            isReady = false;
            // A board that is short, holds a null, has a position out of range or has two gems
            // claiming one cell cannot be matched, so the board is respawned instead.
            if (!TryGetCompleteGemGrid(out GemState[,] gemArray))
            {
                QueueBoardRespawn();
                return;
            }

            gemsExplosionList = new List<GemState>();
            explodedSpecialGemList = new List<GemState>();

            foreach (GemState gem in gems)
            {
                int x = gem.gemObject.xPos;
                int y = gem.gemObject.yPos;
                AxieGemType type = gem.gemObject.gemType;
                if (x > 0 && x < xCount - 1)
                {
                    GemState leftGem = gemArray[x - 1, y];
                    AxieGemType leftType = leftGem.gemObject.gemType;
                    GemState rightGem = gemArray[x + 1, y];
                    AxieGemType rightType = rightGem.gemObject.gemType;
                    if (CheckMinMatch(leftGem.gemObject, gem.gemObject, rightGem.gemObject))
                    {
                        // A gem can sit in several triples; AddGemToExplode ignores repeats in the
                        // break list.
                        AddGemToExplode(gem, gemArray);
                        AddGemToExplode(leftGem, gemArray);
                        AddGemToExplode(rightGem, gemArray);
                    }
                }
                if (y > 0 && y < yCount - 1)
                {
                    GemState leftGem = gemArray[x, y + 1];
                    AxieGemType leftType = leftGem.gemObject.gemType;
                    GemState rightGem = gemArray[x, y - 1];
                    AxieGemType rightType = rightGem.gemObject.gemType;
                    if (CheckMinMatch(leftGem.gemObject, gem.gemObject, rightGem.gemObject))
                    {
                        AddGemToExplode(gem, gemArray);
                        AddGemToExplode(leftGem, gemArray);
                        AddGemToExplode(rightGem, gemArray);
                    }
                }
            }

            // The blasts apply even when no line matched. Their order matters. Thunderstrike runs
            // first and so excludes only matched gems. ApplyPrimalEnchant runs last and excludes
            // every gem the earlier blasts added.
            if (postSwapExplode)
            {
                ThunderstrikeGems(gemArray);
                CrossSlashSwapGems(gemArray);
                SlashSwapGems(gemArray);
                BombSwapGems(gemArray);
                ApplyPrimalEnchant(gemArray);
            }

            // Gems queued for reset by one blast may be destroyed by another, so the reset list is
            // pruned only after all blasts are in.
            RemoveExplodingGemFromReset();

            if (gemsExplosionList.Count > 0)
            {
                explodedCountByX = new int[xCount];
                explodedGemByType = new int[4] { 0, 0, 0, 0 };
                explodedSpecialGemByType = new int[4] { 0, 0, 0, 0 };
                // Reads neighbours from gemArray, so it must run before the loop below nulls those
                // cells.
                CalculateSpecialGemExplosion(gemArray);
                foreach (GemState gem in gemsExplosionList)
                {
                    AccumulateGems(gem);
                    int x = gem.gemObject.xPos;
                    int y = gem.gemObject.yPos;
                    gems.Remove(gem);
                    gemArray[x, y] = null;
                    gem.OnExplode();
                    Destroy(gem.gameObject);
                    explodedCountByX[x] += 1;
                }

                ActivateGemEffects();
                ResetGemStatus();

                // The refill's landing raises isReady again, which brings the next cascade step.
                BattleEventHelper.EnqueueEvent(new RestoreGemsEvent());
                return;
            }

            // Reached only when this step broke nothing, so no triple exists and the move search
            // sees a clean board.
            if (!CheckBoardHasValidMoves())
            {
                QueueBoardRespawn();
                return;
            }

            isAnimating = false;
            // With isAnimating false and isReady true, CanAcceptInput opens unless the battle has
            // ended.
            isReady = true;
            BattleEventHelper.EnqueueEvent(new EndTurnEvent());
        }
    }

    /// <summary>
    /// Strict version of GetGemStatesInArray: succeeds only when every gem is present, has data,
    /// lies inside the grid and owns its cell alone. Example: a gem recorded at xPos 6 on a
    /// six-wide board, or two gems both at (3,1), makes it return false with a null array.
    /// </summary>
    private bool TryGetCompleteGemGrid(out GemState[,] gemArray)
    {
        gemArray = null;

        if (gems == null || gems.Count != xCount * yCount)
        {
            return false;
        }

        GemState[,] tempGemArray = new GemState[xCount, yCount];
        foreach (GemState gem in gems)
        {
            if (gem == null || gem.gemObject == null)
            {
                return false;
            }

            int x = gem.gemObject.xPos;
            int y = gem.gemObject.yPos;
            if (x < 0 || x >= xCount || y < 0 || y >= yCount || tempGemArray[x, y] != null)
            {
                return false;
            }

            tempGemArray[x, y] = gem;
        }

        gemArray = tempGemArray;
        return true;
    }

    /// <summary>
    /// Clears the pending-swap state so the next board does not inherit swap blasts or tripled
    /// gains. isReady is already false from ExplodeGems, so CheckAllGemFloored stays idle until the
    /// new board spawns.
    /// </summary>
    private void QueueBoardRespawn()
    {
        isAnimating = false;
        postSwapExplode = false;
        postSwapGem = null;

        BattleEventHelper.EnqueueEvent(new SpawnGemsEvent());
    }


    /// <summary>
    /// Live version of the CrossSlasher pattern: the eight diagonal cells one and two steps from
    /// postSwapGem, clipped at the edges. Going through AddGemToExplode also queues the gems above
    /// each cell for reset. The cells are never null here because ExplodeGems passes a complete
    /// grid.
    /// </summary>
    public void CrossSlashSwapGems(GemState[,] gemArray)
    {
        if (ModeHelper.HasMode(gameModes, ModeType.CrossSlasher) && postSwapGem != null)
        {
            int centerX = postSwapGem.gemObject.xPos;
            int centerY = postSwapGem.gemObject.yPos;
            int leftTopX = centerX - 2;
            int leftTopY = centerY - 2;
            int topX = centerX - 1;
            int topY = centerY - 1;
            int rightTopX = centerX + 2;
            int rightTopY = centerY + 2;
            int rightX = centerX + 1;
            int rightY = centerY + 1;

            if (leftTopX >= 0)
            {
                if (leftTopY >= 0)
                {
                    GemState checkGem = gemArray[leftTopX, leftTopY];
                    AddGemToExplode(checkGem, gemArray);
                }
                if (rightTopY < yCount)
                {
                    GemState checkGem = gemArray[leftTopX, rightTopY];
                    AddGemToExplode(checkGem, gemArray);
                }
            }
            if (rightTopX < xCount)
            {
                if (leftTopY >= 0)
                {
                    GemState checkGem = gemArray[rightTopX, leftTopY];
                    AddGemToExplode(checkGem, gemArray);
                }
                if (rightTopY < yCount)
                {
                    GemState checkGem = gemArray[rightTopX, rightTopY];
                    AddGemToExplode(checkGem, gemArray);
                }
            }
            if (topX >= 0)
            {
                if (topY >= 0)
                {
                    GemState checkGem = gemArray[topX, topY];
                    AddGemToExplode(checkGem, gemArray);
                }
                if (rightY < yCount)
                {
                    GemState checkGem = gemArray[topX, rightY];
                    AddGemToExplode(checkGem, gemArray);
                }
            }
            if (rightX < xCount)
            {
                if (topY >= 0)
                {
                    GemState checkGem = gemArray[rightX, topY];
                    AddGemToExplode(checkGem, gemArray);
                }
                if (rightY < yCount)
                {
                    GemState checkGem = gemArray[rightX, rightY];
                    AddGemToExplode(checkGem, gemArray);
                }
            }
        }
    }

    /// <summary>
    /// Clears the whole column of postSwapGem after a swap along y, or its whole row otherwise.
    /// </summary>
    public void SlashSwapGems(GemState[,] gemArray)
    {
        if (ModeHelper.HasMode(gameModes, ModeType.Slasher) && postSwapGem != null)
        {
            if (postSwapXAxis)
            {
                int x = postSwapGem.gemObject.xPos;
                // The column walk is bounded by xCount, which equals yCount on the six-by-six
                // board.
                for (int y = 0; y < xCount; y++)
                {
                    GemState checkGem = gemArray[x, y];
                    AddGemToExplode(checkGem, gemArray);
                }
            }
            else
            {
                int y = postSwapGem.gemObject.yPos;
                for (int x = 0; x < yCount; x++)
                {
                    GemState checkGem = gemArray[x, y];
                    AddGemToExplode(checkGem, gemArray);
                }
            }
        }
    }

    /// <summary>
    /// Breaks the 3x3 block centred on postSwapGem, clipped at the board edges. The bare braces
    /// only scope the checkGem variables; those cells are always in range because only y needs
    /// checking there. Example: a centre at (5,2) on the six-wide board skips the right column and
    /// takes six cells.
    /// </summary>
    public void BombSwapGems(GemState[,] gemArray)
    {
        if (ModeHelper.HasMode(gameModes, ModeType.Bomber) && postSwapGem != null)
        {
            int centerX = postSwapGem.gemObject.xPos;
            int centerY = postSwapGem.gemObject.yPos;
            if (centerX > 0)
            {
                int leftX = centerX - 1;
                if (centerY > 0)
                {
                    int leftTopY = centerY - 1;
                    GemState checkGem = gemArray[leftX, leftTopY];
                    AddGemToExplode(checkGem, gemArray);
                }
                {
                    GemState checkGem = gemArray[leftX, centerY];
                    AddGemToExplode(checkGem, gemArray);
                }
                if (centerY < yCount - 1)
                {
                    int leftBottomY = centerY + 1;
                    GemState checkGem = gemArray[leftX, leftBottomY];
                    AddGemToExplode(checkGem, gemArray);
                }
            }
            if (centerY > 0)
            {
                int topY = centerY - 1;
                GemState checkGem = gemArray[centerX, topY];
                AddGemToExplode(checkGem, gemArray);
            }
            {
                GemState checkGem = gemArray[centerX, centerY];
                AddGemToExplode(checkGem, gemArray);
            }
            if (centerY < yCount - 1)
            {
                int bottomY = centerY + 1;
                GemState checkGem = gemArray[centerX, bottomY];
                AddGemToExplode(checkGem, gemArray);
            }
            if (centerX < xCount - 1)
            {
                int rightX = centerX + 1;
                if (centerY > 0)
                {
                    int rightTopY = centerY - 1;
                    GemState checkGem = gemArray[rightX, rightTopY];
                    AddGemToExplode(checkGem, gemArray);
                }
                {
                    GemState checkGem = gemArray[rightX, centerY];
                    AddGemToExplode(checkGem, gemArray);
                }
                if (centerY < yCount - 1)
                {
                    int rightBottomY = centerY + 1;
                    GemState checkGem = gemArray[rightX, rightBottomY];
                    AddGemToExplode(checkGem, gemArray);
                }
            }
        }
    }

    /// <summary>
    /// Breaks up to factor random gems of the type mapped from the current axie's primal enchant,
    /// skipping gems already set to break. It is a no-op when the enchant is missing or unreadable.
    /// It has no swap check of its own and is only called inside the post-swap block of
    /// ExplodeGems.
    /// </summary>
    public void ApplyPrimalEnchant(GemState[,] gemArray)
    {
        PrimalEnchantBaseObj primalEnchantBase = battleState.currentAxie.GetPrimalEnchantBase();
        if (TryGetPrimalEnchantType(primalEnchantBase, out PrimalEnchantType primalEnchantType))
        {
            AxieGemType enchantType = PrimalEnchantHelper.GetAxieGemTypeByEnchantType(primalEnchantType);
            List<GemState> gemArrayByType = GetGemArrayByType(gems, enchantType);
            foreach (GemState exploded in gemsExplosionList)
            {
                gemArrayByType.Remove(exploded);
            }
            // The factor is rounded to a whole count, for example 2.6 gives 3; draws stop early
            // once no candidate is left.
            int breakCount = Mathf.RoundToInt(primalEnchantBase.factor);
            for (int i = 0; i < breakCount; i++)
            {
                if (gemArrayByType.Count > 0)
                {
                    int randomIndex = Random.Range(0, gemArrayByType.Count);
                    GemState gem = gemArrayByType[randomIndex];
                    AddGemToExplode(gem, gemArray);
                    gemArrayByType.Remove(gem);
                }
            }
        }
    }

    /// <summary>
    /// Turns the enchant's type string into a PrimalEnchantType. Enum.TryParse also accepts numeric
    /// strings such as "7" even when no member has that value, so IsDefined is what rejects them.
    /// The BreakMoon value written first is only meaningful when this returns true.
    /// </summary>
    static bool TryGetPrimalEnchantType(PrimalEnchantBaseObj primalEnchantBase, out PrimalEnchantType primalEnchantType)
    {
        primalEnchantType = PrimalEnchantType.BreakMoon;
        return primalEnchantBase != null
            && !string.IsNullOrEmpty(primalEnchantBase.type)
            && System.Enum.TryParse(primalEnchantBase.type, out primalEnchantType)
            && System.Enum.IsDefined(typeof(PrimalEnchantType), primalEnchantType);
    }

    /// <summary>
    /// Breaks up to the rounded mode factor of random Power gems after a swap, skipping Power gems
    /// already in the break list. It runs first among the swap blasts, so only matched gems are
    /// excluded.
    /// </summary>
    public void ThunderstrikeGems(GemState[,] gemArray)
    {
        if (ModeHelper.HasMode(gameModes, ModeType.Thunderstrike) && postSwapGem != null)
        {
            List<GemState> powerGemList = GetGemArrayByType(gems, AxieGemType.Power);
            foreach (GemState exploded in gemsExplosionList)
            {
                if (exploded.gemObject.gemType == AxieGemType.Power)
                {
                    powerGemList.Remove(exploded);
                }
            }
            int strikeCount = Mathf.RoundToInt(ModeHelper.GetModeFactor(gameModes, ModeType.Thunderstrike));
            for (int i = 0; i < strikeCount; i++)
            {
                if (powerGemList.Count > 0)
                {
                    int randomIndex = Random.Range(0, powerGemList.Count);
                    GemState gem = powerGemList[randomIndex];
                    AddGemToExplode(gem, gemArray);
                    powerGemList.Remove(gem);
                }
            }
        }
    }

    /// <summary>
    /// Refills the holes recorded in explodedCountByX. For each column it drops that many new gems
    /// stacked above the board at yCount + count * 4 + 4, the same spacing SpawnGems uses. The new
    /// gems' types are added to gemStats, and animation is flagged so the next settle triggers
    /// another cascade step. When nothing was spawned the flags are left as they were.
    /// </summary>
    public void RestoreGems()
    {
        bool hasSpawned = false;
        int moonCount = 0, starCount = 0, sunCount = 0, powerCount = 0, rainbowCount = 0;
        if (gemPrefabs != null && gemPrefabs.Length > 0)
        {
            for (int x = 0; x < xCount; x++)
            {
                // Throws if explodedCountByX is shorter than xCount, so it must have been sized by
                // ClearBoard or an explode step first.
                for (int count = 0; count < explodedCountByX[x]; count++)
                {
                    // Let's randomize the gem prefab here
                    var gem = Instantiate(RandomizeGemPrefab(), gameObject.transform, false);
                    Rigidbody2D body = gem.GetComponent<Rigidbody2D>();
                    body.gravityScale = 2f;
                    gem.transform.localPosition = new Vector3(x, yCount + (count * 4 + 4), 0);
                    GemState gem_state = gem.GetComponent<GemState>();
                    gem_state.SetActive(true);
                    gems.Add(gem_state);
                    if (gem_state.gemObject.gemType.Equals(AxieGemType.Moon))
                    {
                        moonCount++;
                    }
                    else if (gem_state.gemObject.gemType.Equals(AxieGemType.Star))
                    {
                        starCount++;
                    }
                    else if (gem_state.gemObject.gemType.Equals(AxieGemType.Sun))
                    {
                        sunCount++;
                    }
                    else if (gem_state.gemObject.gemType.Equals(AxieGemType.Power))
                    {
                        powerCount++;
                    }
                    else if (gem_state.gemObject.gemType.Equals(AxieGemType.Rainbow))
                    {
                        rainbowCount++;
                    }
                    hasSpawned = true;
                    gem.SetActive(true);
                }
            }
        }
        // Zeroed before the flags change, so a repeated refill event cannot spawn the same holes
        // twice.
        explodedCountByX = new int[xCount];
        if (hasSpawned)
        {
            gemStats[0] += moonCount;
            gemStats[1] += starCount;
            gemStats[2] += sunCount;
            gemStats[3] += powerCount;
            gemStats[4] += rainbowCount;
            isReady = false;
            isAnimating = true;
        }
    }

    /// <summary>
    /// Releases every gem above a blast to fall again, then empties the list for the next step.
    /// When gems is null the list is left untouched.
    /// </summary>
    private void ResetGemStatus()
    {
        if (gems != null)
        {
            foreach (GemState resetGem in gemsToResetList)
            {
                resetGem.ResetFloor();
            }
            gemsToResetList.Clear();
        }
    }

    /// <summary>
    /// Turns this step's per-type counts, plain plus rainbow bonus, into battle events. Moon, Star
    /// and Sun feed player match totals at face value and resources at triple value on a post-swap
    /// step, then fire their trigger events. Power builds one attack result. The axie plays an
    /// attack animation if Power broke, else a gain animation if resources did. Finally the swap
    /// state is cleared and a combo event with the total count is queued.
    /// </summary>
    private void ActivateGemEffects()
    {
        bool isExploded = false;
        bool isExplodedPower = false;
        BoardModifier gemModifier = new BoardModifier();
        int moonCount = explodedGemByType[0] + explodedSpecialGemByType[0];
        if (moonCount > 0)
        {
            isExploded = true;
            int modCount = moonCount;
            battleState.currentPlayer.playerMatchMoon += modCount;
            // Example: a swap breaking three Moons adds 3 to playerMatchMoon but 9 to the Moon
            // resource; the same three in a later cascade step add 3 to each.
            if (postSwapExplode)
            {
                modCount = moonCount * 3;
            }
            gemModifier.gemModifiers[0] = modCount;
            BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.BreakMoon, battleState.currentPlayer, battleState.targetPlayer));
        }
        int starCount = explodedGemByType[1] + explodedSpecialGemByType[1];
        if (starCount > 0)
        {
            isExploded = true;
            int modCount = starCount;
            battleState.currentPlayer.playerMatchStar += modCount;
            if (postSwapExplode)
            {
                modCount = starCount * 3;
            }
            gemModifier.gemModifiers[1] = modCount;
            BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.BreakStar, battleState.currentPlayer, battleState.targetPlayer));
        }
        int sunCount = explodedGemByType[2] + explodedSpecialGemByType[2];
        if (sunCount > 0)
        {
            isExploded = true;
            int modCount = sunCount;
            battleState.currentPlayer.playerMatchSun += modCount;
            if (postSwapExplode)
            {
                modCount = sunCount * 3;
            }
            gemModifier.gemModifiers[2] = modCount;
            BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.BreakSun, battleState.currentPlayer, battleState.targetPlayer));
        }
        // The resource event and a gain sound fire only when a resource type broke; a step that
        // breaks only Power skips both.
        if (isExploded)
        {
            BattleEventHelper.EnqueueEvent(new GainResourcesEvent(new BattleActionResult
            {
                gainResources = gemModifier,
                sourcePlayer = battleState.currentPlayer,
                targetPlayer = battleState.targetPlayer
            }, true));
            PlayGemEffect();
        }
        int powerCount = explodedGemByType[3] + explodedSpecialGemByType[3];
        if (powerCount > 0)
        {
            int modCount = powerCount;
            battleState.currentPlayer.playerMatchPower += modCount;
            AxieState axieState = battleState.currentAxie;
            isExplodedPower = true;
            BattleActionResult actionResult;
            // Without a primal core, damage comes from damagePower buffed by 0.3 per Power gem;
            // four Power gems pass 1.2f. With a core, the raw count goes to the primal effect
            // instead.
            if (axieState.axie.primalCore == null || axieState.axie.primalCore.primalCoreObj == null)
            {
                int buffedDamage = axieState.CalculateBuffedAmountWithManaCoreLog(
                    axieState.damagePower,
                    axieState.GetDamageIncrease(),
                    0.3f * modCount,
                    ManaCoreEffectType.Damage,
                    "Board Match Attack"
                );

                actionResult = battleState.targetPlayer.CalculateReceiveDamage(
                    buffedDamage,
                    axieState.accuracyFactor,
                    axieState.criticalFactor,
                    battleState.damageModifier
                );
            }
            else
            {
                actionResult = axieState.CalculatePrimalEffectResult(
                    modCount,
                    battleState.targetPlayer,
                    axieState.accuracyFactor,
                    axieState.criticalFactor,
                    battleState.damageModifier
                );
            }
            BattleEventHelper.EnqueueEvent(new BattleActionEvent(actionResult));
            BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.BreakPower, battleState.currentPlayer, battleState.targetPlayer));
        }

        if (isExplodedPower)
        {
            if (battleState.currentAxie.hasAxie && battleState.currentAxie.mixerController != null)
            {
                battleState.currentAxie.mixerController.PlayAttack();
            }
        }
        else if (isExploded)
        {
            if (battleState.currentAxie.hasAxie && battleState.currentAxie.mixerController != null)
            {
                battleState.currentAxie.mixerController.PlayGain();
            }
        }

        // After this the rest of the turn's cascade steps run without swap blasts or tripling.
        postSwapExplode = false;
        postRestoreExplode = false;
        postSwapGem = null;
        // The combo counts the bonuses from rainbow neighbours, but not the rainbow gems
        // themselves.
        BattleEventHelper.EnqueueImmediateEvent(new AddComboEvent(moonCount + starCount + sunCount + powerCount));
    }


    #region Exploding gems Logics
    /// <summary>
    /// Adds one to the slot of the gem's own type; rainbow gems have no slot and add nothing.
    /// </summary>
    private void AccumulateGems(GemState currGem)
    {
        if (currGem.gemObject.gemType == AxieGemType.Moon)
        {
            explodedGemByType[0] += 1;
        }
        else if (currGem.gemObject.gemType == AxieGemType.Star)
        {
            explodedGemByType[1] += 1;
        }
        else if (currGem.gemObject.gemType == AxieGemType.Sun)
        {
            explodedGemByType[2] += 1;
        }
        else if (currGem.gemObject.gemType == AxieGemType.Power)
        {
            explodedGemByType[3] += 1;
        }
    }

    /// <summary>
    /// Adds the gem to the break list once and queues every gem above it in its column for reset.
    /// For example, breaking (2,3) on a board six tall queues (2,4) and (2,5); higher y is up,
    /// matching where gems spawn. A rainbow gem is also recorded once in the rainbow list for the
    /// bonus pass.
    /// </summary>
    private void AddGemToExplode(GemState currGem, GemState[,] gemArray)
    {
        if (!gemsExplosionList.Contains(currGem))
        {
            gemsExplosionList.Add(currGem);
        }
        int x = currGem.gemObject.xPos;
        // Add the above gem this gem will reset
        for (int startY = currGem.gemObject.yPos + 1; startY < yCount; startY++)
        {
            var aboveGem = gemArray[x, startY];
            if (!gemsToResetList.Contains(aboveGem))
            {
                gemsToResetList.Add(aboveGem);
            }
        }
        if (currGem.gemObject.gemType == AxieGemType.Rainbow && !explodedSpecialGemList.Contains(currGem))
        {
            explodedSpecialGemList.Add(currGem);
        }
    }

    private void RemoveExplodingGemFromReset()
    {
        // A set gives constant-time lookups while filtering the reset list.
        System.Collections.Generic.HashSet<GemState> explosionSet = new System.Collections.Generic.HashSet<GemState>(gemsExplosionList);
        gemsToResetList.RemoveAll(item => explosionSet.Contains(item));
    }

    /// <summary>
    /// Live twin of CheckSpecialGemExplosion. Each breaking rainbow gives one bonus count to the
    /// type of every breaking orthogonal neighbour, capped per type at the number of breaking
    /// rainbows. Example: two rainbows each next to one breaking Star give Star a bonus of 2.
    /// </summary>
    private void CalculateSpecialGemExplosion(GemState[,] gemArray)
    {
        foreach (GemState gemState in explodedSpecialGemList)
        {
            int x = gemState.gemObject.xPos;
            int y = gemState.gemObject.yPos;
            if (x > 0)
            {
                GemState neighbourGem = gemArray[x - 1, y];
                if (gemsExplosionList.Contains(neighbourGem))
                {
                    AxieGemType neighbourType = neighbourGem.gemObject.gemType;
                    AddGemToExplodedSpecialGemByIndex(neighbourGem);
                }
            }
            if (x < xCount - 1)
            {
                GemState neighbourGem = gemArray[x + 1, y];
                if (gemsExplosionList.Contains(neighbourGem))
                {
                    AxieGemType neighbourType = neighbourGem.gemObject.gemType;
                    AddGemToExplodedSpecialGemByIndex(neighbourGem);
                }
            }
            if (y > 0)
            {
                GemState neighbourGem = gemArray[x, y - 1];
                if (gemsExplosionList.Contains(neighbourGem))
                {
                    AxieGemType neighbourType = neighbourGem.gemObject.gemType;
                    AddGemToExplodedSpecialGemByIndex(neighbourGem);
                }
            }
            if (y < yCount - 1)
            {
                GemState neighbourGem = gemArray[x, y + 1];
                if (gemsExplosionList.Contains(neighbourGem))
                {
                    AxieGemType neighbourType = neighbourGem.gemObject.gemType;
                    AddGemToExplodedSpecialGemByIndex(neighbourGem);
                }
            }
        }
    }

    private void AddGemToExplodedSpecialGemByIndex(GemState currGem)
    {
        if (currGem.gemObject.gemType == AxieGemType.Moon)
        {
            AddGemToExplodedSpecialGemByIndex(0);
        }
        else if (currGem.gemObject.gemType == AxieGemType.Star)
        {
            AddGemToExplodedSpecialGemByIndex(1);
        }
        else if (currGem.gemObject.gemType == AxieGemType.Sun)
        {
            AddGemToExplodedSpecialGemByIndex(2);
        }
        else if (currGem.gemObject.gemType == AxieGemType.Power)
        {
            AddGemToExplodedSpecialGemByIndex(3);
        }
    }

    /// <summary>
    /// The per-type bonus can never exceed the number of breaking rainbow gems.
    /// </summary>
    private void AddGemToExplodedSpecialGemByIndex(int index)
    {
        if (explodedSpecialGemByType[index] < explodedSpecialGemList.Count)
        {
            explodedSpecialGemByType[index] += 1;
        }
    }

    private void PlayGemEffect()
    {
        // The integer draw is 0 to 3, so exactly one of the four clips plays, each about a quarter
        // of the time.
        int randomIndex = Random.Range(0, 4);
        if (randomIndex == 0)
        {
            MasterAudio.PlaySoundAndForget("GainResource1");
        }
        else if (randomIndex == 1)
        {
            MasterAudio.PlaySoundAndForget("GainResource2");
        }
        else if (randomIndex == 2)
        {
            MasterAudio.PlaySoundAndForget("GainResource3");
        }
        else if (randomIndex == 3)
        {
            MasterAudio.PlaySoundAndForget("GainResource4");
        }
    }

    #endregion


    /// <summary>
    /// Snapshot holds each gem's own data plus the spawn modifier and rainbow chance; the caps,
    /// running totals, per-step lists and turn flags are not part of it.
    /// </summary>
    public BoardStateData ConvertToStateData()
    {
        BoardStateData boardStateData = new BoardStateData();
        List<GemStateData> gemStateData = new List<GemStateData>();
        foreach (GemState gem in gems)
        {
            gemStateData.Add(gem.ConvertToStateData());
        }
        boardStateData.gems = gemStateData;
        boardStateData.boardModifier = boardModifier;
        boardStateData.specialGemChance = specialGemChance;
        return boardStateData;
    }
}
