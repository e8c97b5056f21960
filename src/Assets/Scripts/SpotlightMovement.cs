/*
 * Drives a physics-moved spotlight through repeated rounds of a two-press selection game and keeps
 * the score display in sync. Start fires it diagonally; once the GameMaster found by tag reports
 * the game has started and canInput has been set from outside, the first Space press locks it to
 * horizontal travel and the second locks it in place and runs LiftBars. LiftBars tallies whatever
 * trigger the spotlight last overlapped, plays the bar animation, raises the launch force and
 * fires again, so yIsFrozen and canInput together decide which press is accepted. Update redraws
 * every counter each frame and shows the game-over text after three DeathBringer hits.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class SpotlightMovement : MonoBehaviour
{
    /// <summary>
    /// Impulse magnitude for every launch; LiftBars grows it each round and a restart sets it to
    /// 50.
    /// </summary>
    [SerializeField][Range(0.00001f, 100f)] private float force = 5;
    [SerializeField] GameObject GUI = null;
    [SerializeField] GameObject bars = null;
    [SerializeField] TextMeshProUGUI roundText = null;
    [SerializeField] TextMeshProUGUI GAMEOVER = null;
    [SerializeField] TextMeshProUGUI scoreText = null;
    [SerializeField] TextMeshProUGUI livesText = null;
    [SerializeField] TextMeshProUGUI kingScoreText = null;
    [SerializeField] TextMeshProUGUI warriorScoreText = null;
    [SerializeField] TextMeshProUGUI deathBringerCountText = null;

    GameObject gameController;

    /// <summary>
    /// The touching flags are written by the trigger callbacks and read only in LiftBars; yIsFrozen
    /// tells Update whether the next Space press is the first or second of a round.
    /// </summary>
    bool touchingWarrior, touchingKing, touchingDeathBringer, yIsFrozen;
    float lastPosX, dx, dy;
    Vector2 dir;
    Rigidbody2D rb;

    [HideInInspector] public bool canInput;

    int roundNum = 1;
    int score, kingCount, warriorCount, deathBringerCount;
    int lives = 3;

    private void Awake()
    {
        // Input stays blocked until an outside caller, such as GameMaster's zoom coroutine, sets
        // canInput to true.
        canInput = false;
    }

    private void Start()
    {
        lastPosX = transform.position.x;
        rb = GetComponent<Rigidbody2D>();

        gameController = GameObject.FindGameObjectWithTag("GameController");

        // Fire uses rb, so it has to run after the Rigidbody2D is cached.
        Fire();
    }

    private void Update()
    {        
        // Restart game
        if (GAMEOVER.isActiveAndEnabled && Input.GetKeyDown(KeyCode.Space))
        {
            GAMEOVER.gameObject.SetActive(false);
            // score is recomputed from the counters further down every frame, so zeroing it here
            // only lasts until then.
            roundNum = score = kingCount = warriorCount = deathBringerCount = 0;
            lives = 3;
            force = 50;
        }

        // Dont run logic if game controller doesnt exist
        if (gameController == null)
        {
            return;
        }

        // First press of space / reset position + launch spotlight
        if (Input.GetKeyDown(KeyCode.Space) && !yIsFrozen && gameController.GetComponent<GameMaster>().hasStarted && canInput)
        {
            // Display GUI
            if (GUI != null && !GUI.activeInHierarchy)
            {
                GUI.SetActive(true);
            }

            // Assigning the constraints replaces any earlier set, so only Y is locked and
            // horizontal motion continues.
            rb.constraints = RigidbodyConstraints2D.FreezePositionY;
            
            // calculate forward direction by comparing current and last positions
            if (transform.position.x > lastPosX)
            {
                dx = 1;
            }
            else if (transform.position.x < lastPosX)
            {
                dx = -1;
            }

            // Create a direction vector to make it face in the desired direction
            dir = new Vector2(dx, 0);
            yIsFrozen = true;

            // Reset back to ideal spawn point
            if (gameController != null)
            {
                // If several spawn points touch the collider, the one latest in the list wins; if
                // none touch, the position is left as it is.
                foreach (GameObject spawnPoint in gameController.GetComponent<GameMaster>().spawnPoints)
                {
                    if (GetComponent<Collider2D>().IsTouching(spawnPoint.GetComponent<Collider2D>()))
                    {
                        GetComponent<Transform>().position = spawnPoint.GetComponent<Transform>().position;
                    }
                }
            }

            // Use the directional force
            rb.AddForce(dir.normalized * force, ForceMode2D.Impulse);

            ////////////////////////// 
            /// 2nd press of space ///
            ////////////////////////// 
        }
        else if (Input.GetKeyDown(KeyCode.Space) && yIsFrozen && canInput)
        {
            // Reset back to ideal spawn point
            foreach (GameObject spawnPoint in gameController.GetComponent<GameMaster>().spawnPoints)
            {
                if (GetComponent<Collider2D>().IsTouching(spawnPoint.GetComponent<Collider2D>()))
                {
                    GetComponent<Transform>().position = spawnPoint.GetComponent<Transform>().position;
                }
            }

            // Replacing the Y lock with an X lock leaves only vertical motion while the bars
            // animate.
            rb.constraints = RigidbodyConstraints2D.FreezePositionX;

            if (bars != null)
            {
                StartCoroutine(LiftBars());
            }
        }

        lastPosX = transform.position.x;

        // Kings weigh five: 3 warriors and 2 kings give 3 + 10 = 13.
        score = warriorCount + (kingCount * 5);

        scoreText.text = $"TOTAL SCORE: {score}";
        livesText.text = $"REMAINING LIVES: {lives}";
        warriorScoreText.text = warriorCount.ToString();
        kingScoreText.text = $"{kingCount} (x5)";
        deathBringerCountText.text = $"{deathBringerCount}/3";

        if (deathBringerCount >= 3) // Show gameover screen when youve lost 3 times
        {
            GAMEOVER.gameObject.SetActive(true);
        }

        Debug.Log(canInput);
    }

    /// <summary>
    /// Each stay callback clears the other two flags, so with several tagged overlaps the last
    /// collider reported sets the result.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.CompareTag("Warrior"))
        {
            touchingWarrior = true;
            touchingKing = false;
            touchingDeathBringer = false;
        }
        else if (collision.CompareTag("King"))
        {
            touchingKing = true;
            touchingDeathBringer = false;
            touchingWarrior = false;
        }
        else if (collision.CompareTag("DeathBringer"))
        {
            touchingDeathBringer = true;
            touchingKing = false;
            touchingWarrior = false;
        }
    }

    /// <summary>
    /// Exiting clears only that tag's flag, leaving a flag set by another overlap untouched.
    /// </summary>
    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Warrior"))
        {
            touchingWarrior = false;
        }
        else if (collision.CompareTag("King"))
        {
            touchingKing = false;
        }
        else if (collision.CompareTag("DeathBringer"))
        {
            touchingDeathBringer = false;
        }
    }

    void Fire()
    {
        // Randomly set initial direction
        if (Random.Range(0, 100) < 50)
        {
            dx = 1;
        }
        else
        {
            dx = -1;
        }
        if (Random.Range(0, 100) < 50)
        {
            dy = 1;
        }
        else
        {
            dy = -1;
        }
        dir = new Vector2(dx, dy);

        // Use the directional force
        rb.AddForce(dir.normalized * force, ForceMode2D.Impulse);
    }

    IEnumerator LiftBars()
    {
        // Blocking input here stops further Space presses from starting this coroutine again while
        // the bars move.
        canInput = false;

        // Add to counters according to what it is touching
        if (touchingKing)
        {
            Debug.Log("king");
            kingCount++;
        }
        else if (touchingWarrior)
        {
            Debug.Log("warrior");
            warriorCount++;
        }
        else if (touchingDeathBringer)
        {
            Debug.Log("deathbringer");
            deathBringerCount++;
            lives--;

            // Clamp lives so it doesnt go too far down
            if (lives <= 0)
            {
                lives = 0;
            }

            // Clamp the DB counter so we dont have, e.g. 4/3
            if (deathBringerCount >= 3)
            {
                deathBringerCount = 3;
            }
        }

        bars.GetComponent<Animator>().SetTrigger("lift");

        yield return new WaitForSeconds(2);

        bars.GetComponent<Animator>().SetTrigger("drop");

        yield return new WaitForSeconds(1);

        // Clearing all constraints frees both axes before the next diagonal launch.
        rb.constraints = RigidbodyConstraints2D.None;

        yIsFrozen = false;
        roundNum++;
        // Growth scales with the new round: starting from 5, round 2 adds 4 to give 9, and round 3
        // adds 6 to give 15.
        force += roundNum * 2;
        roundText.text = "ROUND: " + roundNum;
        canInput = true;

        Fire();

        yield break;
    }
}
