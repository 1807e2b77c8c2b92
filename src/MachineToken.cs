/*
 * A clickable UI token carries a TokenEffect and takes its sprite and spend sound from the
 * matching TokenTypes entry in Start. Clicked during PlayCrane with a claw machine present, it
 * plays its sound and asks the machine to start a play with its effect. If the machine accepts,
 * the token turns Invalid, moves up to its grandparent, rises each frame and is destroyed four
 * seconds later.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[System.Serializable]
public class TokenType
{
    public TokenEffect Effect;
    public Sprite Sprite;
    public AudioClip SpendSFX;
}

public class MachineToken : MonoBehaviour, IPointerClickHandler
{
    public TokenType[] TokenTypes;
    public Image Image;
    public AudioSource SFXEmitter;
    public AudioClip SpendSFX;

    public TokenEffect TokenEffect { get; set; }

    private void Awake()
    {
        // An effect assigned after Awake but before Start still decides which sprite and sound
        // Start picks.
        TokenEffect = TokenEffect.Normal;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Pixels with alpha below 0.5 don't register clicks.
        Image.alphaHitTestMinimumThreshold = 0.5f;
        TokenType type = System.Array.Find(TokenTypes, (TokenType t) => t.Effect == TokenEffect);
        if (type != null)
        {
            Image.sprite = type.Sprite;
            SpendSFX = type.SpendSFX;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (TokenEffect == TokenEffect.Invalid)
        {
            // Spent tokens rise at 90 × 24 = 2160 anchored units per second.
            GetComponent<RectTransform>().anchoredPosition += new Vector2(0, 90f * 24f * Time.deltaTime);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (GameManager.Global.State == GameManager.ModalState.PlayCrane && GameManager.Global.CurrentClawMachine)
        {
            if(SFXEmitter && SpendSFX)
            {
                SFXEmitter.PlayOneShot(SpendSFX);
            }
            if (GameManager.Global.CurrentClawMachine.StartPlay(TokenEffect))
            {
                TokenEffect = TokenEffect.Invalid;
                // Adding the old parent's anchored position before reparenting with
                // worldPositionStays false keeps the token close to where it was shown.
                Vector2 pos = transform.parent.GetComponent<RectTransform>().anchoredPosition;
                GetComponent<RectTransform>().anchoredPosition += pos;
                transform.SetParent(transform.parent.parent, false);
                Destroy(gameObject, 4f);
            }
        }
    }
}
