/*
 * Moves an object with DOTween between an appear point and a target point for its show and
 * disappear animations. On first enable it fixes the target from the current position or a screen
 * anchor, plus a scaled offset. It fixes the appear point by shifting that target along
 * appearDirection, and both points stay fixed afterwards. Start or Restart places the object and,
 * with autoShow, runs show after the delay. show tweens to the target, optionally overshooting and
 * settling, keeps any SpriteDrag off until it lands and raises OnShowEnd; disAppear tweens back to
 * the appear point and may deactivate or destroy the object.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class UIEffect : Effect {
	public enum AppearDirection{
		None,
		Left,
		Right,
		Center,
		Up,
		down
	}

	public enum DisAppearType{
		None,
		AppearPoint,
		OppositeAppearPoint //对侧出现坐标
	}
	
	public enum TargetType{
		None,
		CURRENT,//当前位置
		CENTER,	//中心位置
		TOP,//中上
		BOTTOM,//底部 
		LEFT,//左边
		RIGHT,//右边
		TOP_LEFT,	//左上
		TOP_RIGHT,	//右上
		BOTTOM_LEFT,	//左下
		BOTTOM_RIGHT	//右下
	}
	/// <summary>
	/// Used only when autoShow is off: true starts the object at its target, and false starts it at
	/// its appear point.
	/// </summary>
	public bool showScreen = true;//直接显示在屏幕上
    public DisAppearType disAppearType = DisAppearType.AppearPoint; //消失类型
    public Vector2 targetOffset = Vector2.zero;//目标偏移
	public AppearDirection appearDirection; //对象出现方向
	public TargetType targetType;//目标对象类型
	public float appearOffset = 1;//出现偏移量
	public Ease easeShow = Ease.InBack; //出现缓动
	public float tweenTime = 1f;//面板弹性动画时间
	public float tweenTimeDisappear = 1f;//面板弹性动画时间
	public Ease easeDisappear;//消失缓动
	public bool showMoveBackEffect = false;
	public bool disAppearAffterEffect = true;//消失后是否隐藏
	public bool destoryAffterDisappear = false;


	//计算得到的
	private Vector3 m_targetPos;//目标位置
	private Vector3 m_appearPos;//出现位置

	protected Vector3 targetPos{
		get{ return m_targetPos; }
	}
	protected Vector3 appearPos{
		get{ return m_appearPos; }
	}

	/// <summary>
	/// Set after the first OnEnable, so later disable and enable cycles keep the first computed
	/// positions even if the object has moved.
	/// </summary>
	private bool inited;//外部初始化标志

	void Awake() {

	}

	protected override void Start(){
		if (autoShow) {
			effectTarget.position = m_appearPos;
			delayShow (delay);
		} else {
			if (showScreen) {
				effectTarget.position = m_targetPos;
			} else {
				effectTarget.position = m_appearPos;
			}
		}
	}

	protected override void OnEnable() {
		base.OnEnable ();
		if (inited) { return; }
		//初始化
		if (effectTarget == null) {
			// Without an assigned target, the effect moves its own transform.
			effectTarget = transform;
		}
		m_targetPos = getTargetPosition ();
		m_appearPos = getAppearPosition (m_targetPos);
		inited = true;
	}

	//计算当前出现坐标
	private Vector3 getAppearPosition(Vector3 targetPos){
		Vector3 pos = targetPos;
		switch (appearDirection) {
		case AppearDirection.Left:
			// For example, Left with appearOffset 1 and target x 3 gives appear x 2. Center uses
			// the world origin for x and y, and None keeps the target, so show has no distance to
			// travel.
			pos.x = targetPos.x - appearOffset;
			break;
		case AppearDirection.Right:
			pos.x = targetPos.x + appearOffset;
			break;
		case AppearDirection.Center:
			pos.x = 0;
			pos.y = 0;
			break;
		case AppearDirection.Up:
			pos.y = targetPos.y + appearOffset;
			break;
		case AppearDirection.down:
			pos.y = targetPos.y - appearOffset;
			break;
		default:
			break;
		}
		return pos;
	}

	private Vector3 getTargetPosition(){
		Vector3 targetPos = effectTarget.position;
		switch (targetType) {
		case TargetType.CURRENT:
			targetPos = effectTarget.position;
			break;
		case TargetType.CENTER:
			targetPos = Native2dScreenUtil.GetScreenCenter ();
			break;
		case TargetType.TOP:
			targetPos = Native2dScreenUtil.GetScreenTopCenter ();
			break;
		case TargetType.BOTTOM:
			targetPos = Native2dScreenUtil.GetScreenBottomCenter ();
			break;
		case TargetType.LEFT:
			targetPos = Native2dScreenUtil.GetScreenMiddleLeft ();
			break;
		case TargetType.RIGHT:
			targetPos = Native2dScreenUtil.GetScreenMiddleRight ();
			break;
		case TargetType.TOP_LEFT:
			targetPos = Native2dScreenUtil.GetScreenTopLeft ();
			break;
		case TargetType.TOP_RIGHT:
			targetPos = Native2dScreenUtil.GetScreenTopRight ();
			break;
		case TargetType.BOTTOM_LEFT:
			targetPos = Native2dScreenUtil.GetScreenBottomLeft ();
			break;
		case TargetType.BOTTOM_RIGHT:
			targetPos = Native2dScreenUtil.GetScreenBottomRight ();
			break;
		default:
			break;
		}

		// The parent's x scale scales the offset on both axes, so offset (2, 1) under a parent of
		// scale 0.5 adds (1, 0.5).
		float _scaleOffset = 1;
		if (transform.parent) {
			_scaleOffset = transform.parent.localScale.x;
		}

		targetPos.x += targetOffset.x * _scaleOffset;
		targetPos.y += targetOffset.y * _scaleOffset;
		// z is taken from the current position, so screen anchors do not change depth.
		targetPos.z = effectTarget.position.z;
		return targetPos;
	}

	/// <summary>
	/// 重置位置
	/// </summary>
	public void Restart(){

		if (autoShow) {
			effectTarget.position = m_appearPos;
			delayShow (delay);
		} else {
			if (showScreen) {
				effectTarget.position = m_targetPos;
			} else {
				effectTarget.position = m_appearPos;
			}
		}

	}

	public override void show(){
        // Dragging is off for the length of the show tween and comes back on when it completes,
        // just before OnShowEnd is raised.
        SpriteDrag drag = this.gameObject.GetComponent<SpriteDrag> ();
        if (drag != null) {
            drag.enabled = false;
        }
        Debug.Log("===================show 1");


		if (showMoveBackEffect) {
			//移动回一点点
			Vector3 toPos = m_targetPos;
			toPos -= m_appearPos;
			Vector3 fixPos = m_targetPos + new Vector3 (toPos.x * 0.1f, toPos.y * 0.1f, 0);
			var seq = DOTween.Sequence ();
			seq.Append(effectTarget.DOMove (m_targetPos, tweenTime).SetEase(easeShow));
			seq.Append (effectTarget.DOMove (fixPos, 0.2f));
			seq.Append (effectTarget.DOMove (m_targetPos, 0.1f));
			seq.Play().OnComplete (()=> {
                if (drag != null) {
                    drag.enabled = true;
                }
                showEnd ();
			});

		} else {
			effectTarget.DOMove (m_targetPos, tweenTime).SetEase(easeShow).OnComplete ((()=> {
                if (drag != null) {
                    drag.enabled = true;
                }
                showEnd ();
			}));
		}
	}
		
		
	/// <summary>
	/// This is an overload with a bool, not an override of Effect's parameterless virtual. A call
	/// to disAppear() through a UIEffect reference lands here, while Effect.delayDisAppear calls
	/// the virtual one. disAppearEnd fires before any deactivation, and destoryAffterDisappear acts
	/// only when disAppearAffterEffect is set.
	/// </summary>
	public void disAppear(bool animation = true){
        Vector3 toPos = m_appearPos;

        if (animation) {
            effectTarget.DOMove(toPos, tweenTimeDisappear).SetEase(easeDisappear).OnComplete(() => {
                disAppearEnd();
                if (disAppearAffterEffect) {
                    effectTarget.gameObject.SetActive(false);
                    gameObject.SetActive(false);
                    if (destoryAffterDisappear) {
                        Destroy(gameObject);
                    }
                }
            });
        } else {
            // Without animation the jump is immediate, and OnDisAppearEnd is not raised.
            effectTarget.transform.position = toPos;
            if (disAppearAffterEffect) {
                effectTarget.gameObject.SetActive(false);
                gameObject.SetActive(false);
                if (destoryAffterDisappear) {
                    Destroy(gameObject);
                }
            }
        }
    }

    //获取消失坐标
    private Vector3 getDisAppearPosition(Vector3 appearPos, Vector3 targetPos) {
        Vector3 pos = effectTarget.position;
        switch (disAppearType) {
            case DisAppearType.AppearPoint:
                pos = appearPos;
                break;
            case DisAppearType.OppositeAppearPoint:
                Vector3 offsetPos = targetPos - appearPos;
                pos = targetPos + offsetPos;
                break;
            default:
                break;
        }
        return pos;
    }
}
