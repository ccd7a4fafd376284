/*
 * Animates a juice dispenser. Looping tweens keep the juice sprite wobbling, OpenMachine raises or
 * lowers the tag, and DoStartAddJuice makes the juice level sink while it starts a pour particle
 * and a looping sound; OnHandleUp stops all three. Handle down, handle up and the new-button click
 * are reported through VoidDelegate fields, each passing this GameObject. UpdateFlavor swaps the
 * tag and juice sprites and marks the particle for rebuilding, so the next DoStartAddJuice creates
 * one textured for the new flavor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class JuiceMachine : MonoBehaviour {
    public GameObject m_juice;
    public GameObject m_handleButton;
    public GameObject m_newButton;
    public GameObject m_Tag;
    public GameObject m_particle;    
    public string m_pathPre;
    /// <summary>
    /// Particle made by DoStartAddJuice and reused until the flavor changes.
    /// </summary>
    private GameObject m_curParticle;
    /// <summary>
    /// Set by UpdateFlavor so that the next DoStartAddJuice replaces the particle.
    /// </summary>
    private bool m_newParticle;
    /// <summary>
    /// Closed position of the tag, captured in Start; OpenMachine moves the tag relative to it.
    /// </summary>
    private Vector3 m_tagPosition;
    /// <summary>
    /// Prefix of a Resources texture name; flavor index 2 loads Texture/milkshake3.
    /// </summary>
    public string m_particlePathPre = "milkshake";

    public delegate void VoidDelegate(GameObject go);
    public VoidDelegate OnJuiceHandleDown;
    public VoidDelegate OnJuiceHandleUp;
    public VoidDelegate OnJuiceNewClick;

    //speed
    public float m_drainV = 0.01f;

    //lock
    private bool m_machineEnable = true;
    private int m_flavorIndex = -1;

    /// <summary>
    /// Random GUID ids tie the looping sequences to this instance, so OnDestroy kills only its own.
    /// </summary>
    private string m_juiceSeqId;
    private string m_juiceSeqId2;

    /// <summary>
    /// Setting this skips the sprite update and particle flag that UpdateFlavor performs.
    /// </summary>
    public int flavorIndex {
        get{ return m_flavorIndex; }
        set{ m_flavorIndex = value; }
    }
    // Use this for initialization
    void Start() {
        m_tagPosition = m_Tag.transform.localPosition;
        
        m_juiceSeqId = System.Guid.NewGuid().ToString();
        m_juiceSeqId2 = System.Guid.NewGuid().ToString();

        Sequence s = DOTween.Sequence();
        // The interval is drawn once, between 0.3 and 0.5 seconds; after each interval the juice
        // is mirrored on x, so it flips back and forth.
        s.AppendInterval(0.3f + UnityEngine.Random.value * 0.2f);
        s.AppendCallback(() => {
            Vector3 v = m_juice.transform.localScale;
            v.x = -v.x;
            m_juice.transform.localScale = v;   
        }) ;
        // -1 loops without end; only OnDestroy stops it.
        s.SetLoops(-1);
        s.SetId(m_juiceSeqId);

        Sequence s2 = DOTween.Sequence();
        // Stretches y to 1.2 over 1 to 1.5 seconds, then back to 1 over 1 second, on every loop.
        s2.Append(m_juice.transform.DOScaleY(1.2f, 1.0f + UnityEngine.Random.value * 0.5f));
        s2.Append(m_juice.transform.DOScaleY(1.0f, 1.0f));
        s2.SetLoops(-1);
        s2.SetId(m_juiceSeqId2);
    }

    void OnDestroy() {
        DOTween.Kill(m_juiceSeqId);
        DOTween.Kill(m_juiceSeqId2);
    }


    // Update is called once per frame
    void Update() {

    }

    public void UpdateFlavor(int index) {
        if (m_flavorIndex == index) {
            return;
        }
        // A call with the current index returns early above, so the existing particle is kept.
        m_newParticle = true;
        m_flavorIndex = index;
        // Sprite files count from 1: index 0 uses flavor1.png and juice1.png.
        m_Tag.GetComponent<DynamicAsset>().url = m_pathPre + "flavor" + (index + 1) + ".png";
        m_juice.GetComponent<DynamicAsset>().url = m_pathPre + "juice" + (index + 1) + ".png";
    }

    /// <summary>
    /// Enabled hides the new button and this object's sprite and makes the handle touchable;
    /// disabled reverses all three.
    /// </summary>
    public void  SetMachineEnable(bool enable = true) {
        m_machineEnable = enable;
        if (m_machineEnable){
            m_newButton.SetActive(false);
            gameObject.GetComponent<SpriteRenderer>().enabled = false;
            m_handleButton.GetComponent<SpriteTouch>().enabled = true;
        }else {
            m_newButton.SetActive(true);
            gameObject.GetComponent<SpriteRenderer>().enabled = true;
            m_handleButton.GetComponent<SpriteTouch>().enabled = false;
        }
    }

    public void SetHandleEnable(bool enable = true) {
        m_handleButton.GetComponent<SpriteTouch>().enabled = enable;
    }

    /// <summary>
    /// Opening lifts the tag 10 local units above its closed position and moves it to the MakeFront
    /// layer; closing brings it back to Default.
    /// </summary>
    public void OpenMachine(bool open = true,bool animation = true) {
        if (open) {
            if (animation) {

                m_Tag.GetComponent<SpriteRenderer>().sortingLayerName = "MakeFront";
                
                m_Tag.transform.DOLocalMove(m_tagPosition + new Vector3(0, 10, 0), 1.0f);
                              
            } else {
                m_Tag.transform.localPosition = m_tagPosition + new Vector3(0, 10, 0);
                m_Tag.GetComponent<SpriteRenderer>().sortingLayerName = "MakeFront";
            }
        }else {
            if (animation) {
                // The layer resets only after the move back, so the tag stays in front while it
                // slides down.
                Sequence s = DOTween.Sequence();
                s.Append(m_Tag.transform.DOLocalMove(m_tagPosition, 1.0f));
                s.AppendCallback(() => {
                    m_Tag.GetComponent<SpriteRenderer>().sortingLayerName = "Default";
                }) ;
            } else {
                m_Tag.transform.localPosition = m_tagPosition;
                m_Tag.GetComponent<SpriteRenderer>().sortingLayerName = "Default";
            }
        }
    }

    public void setJuiceEmpty(bool empty = true) {
        if (empty) {
            // Local y -2.2 is the empty level; AddJuice tweens back up to 0 over dt seconds.
            m_juice.transform.localPosition = new Vector3(0.0f,-2.2f,0.0f);
        }else {
            m_juice.transform.localPosition = new Vector3(0.0f,0.0f,0.0f);
        }
    }

    public void AddJuice(float dt = 3.0f) {
        m_juice.transform.DOLocalMove(new Vector3(0,0,0),dt);
    }

    public void DoStartAddJuice() {
        // Started by name so that OnHandleUp can stop it with StopCoroutine and the same string.
        StartCoroutine("DoDrainJuice");
        AudioManager.Instance.PlayMusic(SoundConifgs.Sound_pouring_soda, 1, true, false);
        // The else branch needs m_curParticle, which exists only after a call that took this
        // branch, so UpdateFlavor with a new index must run before the first pour.
        if (m_newParticle)
        {
            if (m_curParticle)
            {
                Destroy(m_curParticle);
            }
            m_curParticle = Instantiate(Resources.Load("Prefab/PourJuice")) as GameObject;
            m_curParticle.GetComponent<Particle2DSystem>().configValues.texture = Resources.Load("Texture/"+m_particlePathPre + (m_flavorIndex + 1)) as Texture;
            // Parented beside the m_particle template, then placed at its world position and given
            // its sorting order.
            m_curParticle.transform.SetParent(m_particle.transform.parent,false);
            m_curParticle.SetActive (true);
            m_curParticle.transform.position = m_particle.transform.position;
            m_curParticle.GetComponent<Particle2DSystem>().sortingOrder = m_particle.GetComponent<Particle2DSystem>().sortingOrder;
            m_curParticle.GetComponent<Particle2DSystem>().playOnAwake = true;
            m_curParticle.GetComponent<Particle2DSystem>().Play();
        }
        else
        {
            m_curParticle.SetActive(true);
            m_curParticle.GetComponent<Particle2DSystem>().playOnAwake = true;
            m_curParticle.GetComponent<Particle2DSystem>().Play();
        }
        
        m_newParticle = false;
    }

    public void OnHandleDown() {
        Debug.Log("=========OnHandleDown======");
        if (OnJuiceHandleDown!=null) {
            OnJuiceHandleDown(gameObject);
        }
        AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_press_keyboard, 0, 1);
        // Pushes the handle down 0.1; OnHandleUp adds the same 0.1 back, so down and up calls must
        // pair up to keep the rest position.
        m_handleButton.transform.localPosition += new Vector3(0, -0.1f, 0);
    }
    public void OnHandleUp() {
        Debug.Log("=========OnHandleUp======");
        if (OnJuiceHandleUp !=null) {
            OnJuiceHandleUp(gameObject);
        }
        m_handleButton.transform.localPosition += new Vector3(0, 0.1f, 0);
        StopCoroutine("DoDrainJuice");
        if (m_curParticle) { 
            m_curParticle.GetComponent<Particle2DSystem>().Stop(false);
        }
        AudioManager.Instance.StopMusicByPath(SoundConifgs.Sound_pouring_soda);
    }

    public void OnNewButtonClick() {
        Debug.Log("=========OnNewButtonClick======");
        if (OnJuiceNewClick != null) {
            OnJuiceNewClick(gameObject);
        }
    }
    /// <summary>
    /// Lowers the juice by m_drainV every 0.1 seconds, which is 0.1 units per second at the default
    /// 0.01. Nothing limits how far it goes; it runs until OnHandleUp stops it.
    /// </summary>
    public IEnumerator DoDrainJuice() {
        while (true) {
         
            m_juice.transform.localPosition += new Vector3(0, -m_drainV, 0);
            yield return new WaitForSeconds(0.1f);
        }
    }
}
