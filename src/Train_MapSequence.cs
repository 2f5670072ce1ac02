/*
 * Drives a train cabin that carries the player between content areas chosen by a three-digit code.
 * Function steps the digits and submits; a submitted code must exist in ContentManager and sit
 * later in the codes list than the current stop, and then MoveTrain closes the doors, starts
 * sound, shake and clipboard, fades the window blend and tint, loads the content, then reverses
 * the effects and reopens the doors. The main camera entering or leaving the trigger powers the
 * dash up through a coroutine or shuts it down. loading and isTurningOn keep those routines from
 * overlapping.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace AlriVex
{
	public class Train_MapSequence : WorldSequence 
	{
		public float transitionDuration = 2.0f;
		public float inTransitDuration = 4.0f;
		/// <summary>
		/// codes and windowTint are read with the same index, so each stop's tint sits at its
		/// code's position.
		/// </summary>
		public List<int> codes;
		public List<Color> windowTint;
		public Clipboard clipboard;
		public List<SequenceObject> dashInstruments;
		public MeshRenderer dashMesh;
		private WaitForSeconds dashStartupWait = new WaitForSeconds(2.0f);
		public AnimationCurve dashLightsTurnOn;
		public float dashLightsTurnOnDuration;
		public bool isTurningOn;
		public WorldDisplay cctvDisplay;

		public int codeOne;
		public int codeTen;
		public int codeHund;
		public TextMesh codeMesh;

		public SequenceObject door_R;
		public SequenceObject door_L;

		public SequenceObject cameraShakeLeft;
		public SequenceObject cameraShakeRight;
		public SequenceObject accelerationLever;

		public SequenceObject hulaGirl;//Easter egg

		/// <summary>
		/// -1 means no stop is set yet, which lets CheckAvailableCode accept any listed code.
		/// </summary>
		private int currentIndex = -1;
		private int currentCode;
		public bool loading;
		//RGB splitting effect
		public CommandBufferBlurRefraction windowBuffer;
		private Coroutine turnOnRoutine;

		void Start () 
		{
			door_L.SetSim("Opened");
			door_R.SetSim("Opened");

			//Put train into its starting position
			currentCode = ContentManager.CurrentCode;
			// The current code has to be in codes, since the result indexes windowTint.
			currentIndex = CheckAvailableCode(currentCode);
			windowBuffer.SetTint(windowTint[currentIndex]);
		}


		private int Code
		{
			get
			{
				// Each digit wraps within 0 to 9, so the code ranges from 0 to 999.
				return codeOne + codeTen * 10 + codeHund * 100;
			}
		}
		
		public override void Function (int id, params int[] values)
		{
			// values[0] of 0 ignores the press; values[1] picks submit (0) or the ones, tens or
			// hundreds digit (1 to 3).
			int sel = values[0];
			int index = values[1];

			if(sel == 0)
			{
				return;
			}

			if(index == 0)
			{
				int codeIndex = CheckAvailableCode(Code);

				// loading blocks a second trip until MoveTrain finishes; the digits reset at once
				// so the panel reads 000.
				if(ContentManager.CodeExists(Code) && codeIndex != -1 && !loading)
				{
					StartCoroutine(MoveTrain(Code, codeIndex));
					codeOne = 0;
					codeTen = 0;
					codeHund = 0;
					loading = true;
				}
			}
			else
			if(index == 1)
			{
				codeOne++;
				if(codeOne > 9)
				{
					codeOne = 0;
				}
			}
			else
			if(index == 2)
			{
				codeTen++;
				if(codeTen > 9)
				{
					codeTen = 0;
				}
			}
			else
			if(index == 3)
			{
				codeHund++;
				if(codeHund > 9)
				{
					codeHund = 0;
				}
			}

			codeMesh.text = string.Format("{0}{1}{2}", codeHund,  codeTen, codeOne);
		}

		public void OnTriggerEnter(Collider other)
		{
			if(other.tag == "MainCamera")
			{
				TurnOnTrain(true);
			}
		}

		public void OnTriggerExit(Collider other)
		{
			if(other.tag == "MainCamera")
			{
				TurnOnTrain(false);
			}
		}

		IEnumerator MoveTrain(int code, int index)
		{
			ContentManager_Audio.instance.OnPrepArea(code);
			//Close side doors
			while(!door_L.StepSim("Closed") | !door_R.StepSim("Closed"))
			{
				yield return null;
			}
			
			//Start acceleration lever animation
			ContentManager_Audio.MuteBus(true);
			ContentManager_Audio.SetEvent("Train_Start", true);
			ContentManager_Audio.SetEvent("Train_Loop", true);
			accelerationLever.Play(true);
			hulaGirl.Play(true);
			clipboard.Transition();

			yield return null;

			//Populate clipboard
			clipboard.UpdateClipboard(code, false, true);
			clipboard.PlayClipboard(true);

			//Display fake cctv
			cctvDisplay.DisplayVideoScreen(true);
			
			cameraShakeLeft.Play(true);
			CameraFollow.SetShake(2, 0.5f);
			CameraFollow.Shake(true);

			//Start blend options
			float blend = 0;
			while(blend < transitionDuration)
			{
				//Hide behind window
				blend += Time.deltaTime;
				// Runs from 1 down to 0; with transitionDuration 2, after 0.5 s the range is 0.75.
				float curve = (transitionDuration - blend) / transitionDuration;
				windowBuffer.BlendRange = curve;
				yield return null;
			}
			
			blend = 0;
			while(blend < transitionDuration)
			{	
				blend += Time.deltaTime;
				Color c = Color.Lerp(windowTint[currentIndex], windowTint[index], blend / transitionDuration);
				windowBuffer.SetTint(c);
				yield return null;
			}

			//Wait for content to load
			yield return ContentManager.instance.LoadWithCode(code, true);

			yield return new WaitForSeconds(inTransitDuration);

			ContentManager_Audio.SetEvent("Train_End", true);
			ContentManager_Audio.SetEvent("Train_Loop", false);

			// The lever must reach its back pose before the window blend returns.
			while(!accelerationLever.StepSim("Back"))
			{
				yield return null;
			}
			
			blend = 0;
			//Start blend options
			while(blend < transitionDuration)
			{
				blend += Time.deltaTime;
				// Mirrors the first blend, bringing the range back from 0 up to 1.
				windowBuffer.BlendRange = blend / transitionDuration;
				yield return null;
			}

			//Right side shake
			cameraShakeRight.Play(true);
			CameraFollow.Shake(false);
			hulaGirl.Play(false);
			clipboard.PlayClipboard(false);
			ContentManager_Audio.MuteBus(false);

			while(!door_L.StepSim("Opened") | !door_R.StepSim("Opened"))
			{
				yield return null;
			}
			cctvDisplay.DisplayVideoScreen(false);

			// currentIndex changes only here, so later codes are judged against the stop just
			// reached.
			loading = false;
			currentCode = code;
			currentIndex = index;
		}

		public int CheckAvailableCode(int code)
		{
			int outp = codes.IndexOf(code);

			// Only stops later in the list pass: with codes 100, 250, 400 and currentIndex 1, code
			// 400 returns 2 and 100 returns -1; a code not in the list gives -1 either way.
			if(currentIndex == -1 || outp > currentIndex)
			{
				return outp;
			}
			else
			{
				return -1;
			}
		}
		
		public void TurnOnTrain(bool value)
		{
			if (value)
			{
				if (!isTurningOn)
				{
					// A power-up already running is left alone rather than started twice.
					turnOnRoutine = StartCoroutine(TurnOnTrain());
				}

				//Turn on clipboard lights
				if (Gameboy.IsAreaGameboyCompleted())
				{
					clipboard.UpdateClipboard(currentCode, true, false);
				}
			}
			else
			{
				if (isTurningOn)
				{
					// Leaving stops a power-up in progress and clears its flag so the next entry
					// can start a fresh one.
					if (turnOnRoutine != null)
					{
						StopCoroutine(turnOnRoutine);
					}
					isTurningOn = false;
				}
				
				for(int i=0;i<dashInstruments.Count;i++)
				{
					dashInstruments[i].Play(false);
				}
				// Emission goes back to black whether or not the power-up had finished.
				dashMesh.material.SetColor("_EmissionColor", Color.black);
				ContentManager_Audio.SetEvent("Train_PowerOn", false);
			}
		}
		
		public IEnumerator TurnOnTrain()
		{
			isTurningOn = true;
			
			yield return dashStartupWait;
			
			for(int i=0;i<dashInstruments.Count;i++)
			{
				dashInstruments[i].Play(true);
			}

			ContentManager_Audio.SetEvent("Train_PowerOn", true);

			//Turn on dash lights
			float elapsed = 0;
			while (elapsed < dashLightsTurnOnDuration)
			{
				elapsed += Time.deltaTime;
				// Clamp01 keeps the last frame, where elapsed may overshoot the duration, at the
				// curve's end value.
				float t = dashLightsTurnOn.Evaluate(Mathf.Clamp01(elapsed / dashLightsTurnOnDuration));
				dashMesh.material.SetColor("_EmissionColor", Color.Lerp(Color.black, Color.white, t));
				yield return null;
			}

			isTurningOn = false;
		}
	}

}
