/*
 * Resolves a 2D mover's velocity against colliders by casting fans of evenly spaced rays from the
 * centre of each of its colliders along the axis of motion. Velocity is cut to the free gap, and
 * any overlap already present is recorded in objectDelta. Hit objects are looked up through
 * PhysicsObjectManager, their per-side collision masks are honoured, and pushable ones are asked
 * recursively how far they can move, so a chain of objects shares the remaining motion. Gravity,
 * AddForce and Translate write velocity when interpolate is set, or move the transform directly
 * otherwise; CommitRecordedVelocity then applies velocity plus objectDelta and shifts currentState
 * into previousState.
 */
using UnityEngine;

namespace AlriVex
{
	public class DynamicObject : PhysicsObject
	{
		public enum UpdateMode
		{
			updateAndMove,
			updateOnly,
			child
		}

		/// <summary>
		/// Inset for the first and last ray of each fan, so edge rays start 0.1 units inside the
		/// collider's corners rather than exactly on them.
		/// </summary>
		public static float skinThreshold = 0.1f;

		[Header("DynamicObject")]
		public Actionable actionable;
		public UpdateMode updateMode;
		public bool interpolate;

		public Vector3 velocity;
		/// <summary>
		/// Overlap correction found during collision checks (a negative gap along the motion).
		/// CommitRecordedVelocity adds it to the position and then zeroes it.
		/// </summary>
		public Vector3 objectDelta;
		public DynamicObject parent;

		[SerializeField]
		bool isKinematic; // Things like the boat or a steel beam

		// Collision types
		public bool actor; // Characters/cats
		public bool sticky; // Logs, fishing poles
		public bool pushable; // Rocks, crates
		public bool isPlatform; // Latches the cats to the platform
		public bool isBouncy;
		public float bounceForce;

		[HideInInspector]
		public bool ranUp, ranDown;

		public int raysPerUnit = 1;
		/// <summary>
		/// RaycastNonAlloc fills at most these 5 slots; only slots 0 and 1 are ever read.
		/// </summary>
		private RaycastHit2D[] hits = new RaycastHit2D[5];
		float width, thickness, gap;
		Vector3 origin;
		int hitCount;
		bool gravityEnabled = true;
		/// <summary>
		/// Each drag step removes drag * 0.01 * 0.01, so the default of 10 takes 0.001 off
		/// velocity.x per step.
		/// </summary>
		float drag = 10f; // meters per second

		// Is set to true if being pushed into a wall
		public bool jammed;
		public float jammedAmount;

		/// <summary>
		/// -Vector3.one marks "not recorded yet"; the first CommitRecordedVelocity replaces it with
		/// the current position so previousState never starts at this value.
		/// </summary>
		public Vector3 currentState = -Vector3.one;
		public Vector3 previousState;

		public float gravity;
		public float groundPercentage;
		/// <summary>
		/// Field copies of the last vertical fan's ray count and hit count, kept for
		/// groundPercentage.
		/// </summary>
		public float rayCount, numRayHit;

		/// <summary>
		/// Returns true if this dynamic object has no ability to be moved.
		/// </summary>
		public bool IsKinematic {
			get {
				return isKinematic;
			}
			// Changing kinematic state also drops any stored velocity.
			set {
				isKinematic = value;

				ClearForces();
			}
		}

		/// <summary>
		/// If set to true, this object will experience gravity and drag.
		/// </summary>
		public bool Gravity {
			get {
				return gravityEnabled;
			}
			set {
				gravityEnabled = value;
			}
		}

		/// <summary>
		/// Instance id of the collider handled by the previous ray, so consecutive rays striking
		/// the same collider resolve it only once; every check resets it to -1 when it finishes.
		/// </summary>
		private int prevCollider = -1;
		private int prevColliderUp = -1;

		/// <summary>
		/// Resolves horizontal motion before vertical; each axis check rewrites its own velocity
		/// component.
		/// </summary>
		public void CheckCollision()
		{
			if (velocity.x != 0)
				CheckCollisionX(velocity.x);
			if (velocity.y != 0)
				CheckCollisionY(velocity.y);
		}

		/// <summary>
		/// Returns the allowed horizontal velocity and stores it in velocity.x. For a collider 3
		/// units tall with raysPerUnit 1, rayCount is 3 and four rays start at -1.5, -0.5, 0.5 and
		/// 1.5 from the centre, the outer two inset by skinThreshold. The (int) cast truncates the
		/// height first, so 2.9 gives only 2 rays' spacing.
		/// </summary>
		public float CheckCollisionX(float velX)
		{
			float dir = Mathf.Sign(velX);
			float velMag = velX;

			for (int i = 0; i < myCollider.Length; i++)
			{
				// Skip if no translation in this direction
				if (Mathf.Abs(velX) > 0.001f)
				{
					width = myCollider[i].bounds.extents.y * 2f;
					int rayCount = Mathf.Max(1, (int)width * raysPerUnit);
					thickness = myCollider[i].bounds.extents.x;

					for (var j = 0; j < rayCount + 1; j++)
					{
						origin = new Vector3(myCollider[i].bounds.center.x,
										   myCollider[i].bounds.center.y - width / 2f + j * (width / rayCount),
										   myCollider[i].bounds.center.z);

						if (j == 0)
							origin.y += skinThreshold;
						else if (j == rayCount)
							origin.y -= skinThreshold;

                        // Rays are 1 unit long from the collider centre, so only obstacles within
                        // 1 unit of it count. They are limited to raycastMask and a depth window
                        // around this object's z.
                        hitCount = Physics2D.RaycastNonAlloc(origin, new Vector2(dir, 0f), hits, 1f, raycastMask, transform.position.z + 1.0f, transform.position.z - 1.0f);

                        if (hitCount > 0) {
							Debug.DrawRay(origin, new Vector2(dir, 0f) * hits[0].distance, dir == -1f ? Color.magenta : Color.blue);
						}

						if (prevCollider == -1 || prevCollider != (hits[0].collider.GetInstanceID())) {
							if (hitCount != 0 && hits[0].collider != null) {
								prevCollider = hits[0].collider.GetInstanceID();

								DynamicObject d = PhysicsObjectManager.GetDynamicObject(hits[0].collider.gameObject.GetInstanceID());
								StaticObject s = PhysicsObjectManager.GetStaticObject(hits[0].collider.gameObject.GetInstanceID());

								if (d) {
									// If the hit object's mask for the facing side has no bit in
									// common with this object's layer, that side does not block us
									// and the ray is ignored.
									if ((layer & (dir == 1f ? d.collisionRight : d.collisionLeft)) == 0)
										continue;
								}

								if (s) {
									if ((layer & (dir == 1f ? s.collisionRight : s.collisionLeft)) == 0)
										continue;
								}

								if (dir == 1) {
									// Contact when half-width plus the step reaches the hit
									// distance plus the target's own x velocity. With thickness
									// 0.5, velX 0.3 and a static hit at 0.7, the gap is 0.2 and
									// velocity becomes 0.2. A hit at 0.4 gives gap -0.1, which
									// goes to objectDelta.x, and velocity becomes 0.
									if ((thickness + velX) >= hits[0].distance + (d == null ? 0 : d.velocity.x)) {
										gap = hits[0].distance - thickness;

										if (gap < 0) {
											objectDelta.x = gap;
											gap = 0;
										} else if (gap < 0.001f)
											gap = 0;

										// Asks the pushable object to move the part of the step
										// beyond the gap. If it was held back, we move the gap
										// plus what it managed: a gap of 0.2 with 0.05 of 0.1
										// granted gives 0.25. If it was not held back, velMag
										// stays velX.
										if (d && d.pushable) {
											float newVelX = d.CheckCollisionX((velX - gap));

											if (newVelX != (velX - gap))
												velMag = newVelX + gap;

										} else
											velMag = gap;
										continue;
									}
								}
								// Going left
								else {
									// Mirror of the rightward case with distances and signs
									// negated; here a positive gap means overlap.
									if ((-thickness + velX) <= -hits[0].distance + (d == null ? 0 : d.velocity.x)) {
										gap = -(hits[0].distance - thickness);

										if (gap > 0) {
											objectDelta.x = gap;
											gap = 0;
										} else if (gap > -0.001f)
											gap = 0;

										if (d && d.pushable) {
											float newVelX = d.CheckCollisionX((velX - gap));

											if (newVelX != (velX - gap))
												velMag = newVelX + gap;
										} else
											velMag = gap;
									}
								}
							}
						}
					}
				}
			}

			prevCollider = -1;

			velocity.x = velMag;

			return velMag;
		}

		/// <summary>
		/// The ranUp and ranDown flags let each direction run only once. Because nothing in this
		/// class clears them, later calls in the same direction return the stored velocity.y until
		/// they are reset.
		/// </summary>
		public float CheckCollisionY(float velY)
		{
            float dir = Mathf.Sign(velY);

			if (dir == 1) {
				var prev = ranUp;
				ranUp = true;

				if (prev) {
                    return velocity.y;
				}
			} else if (dir == -1) {
				var prev = ranDown;
				ranDown = true;

				if (prev) {
                    return velocity.y;
				}
			}

			float velMag = velY;

			for (int i = 0; i < myCollider.Length; i++)
			{
				// Don't run if no translation in this direction
				if (!(Mathf.Abs(velY) > 0.001f))
					continue;

				width = myCollider[i].bounds.extents.x * 2f;
				// Note that Mathf.Sign(0) is 1, so a zero velY counts as upward above.
				rayCount = Mathf.Max(1, (int)width * raysPerUnit);
				numRayHit = 0;

				thickness = myCollider[i].bounds.extents.y;

				for (var j = 0; j < rayCount + 1; j++)
				{
					origin = new Vector3((myCollider[i].bounds.center.x - width / 2f) + j * (width / rayCount),
									   myCollider[i].bounds.center.y,
									   myCollider[i].bounds.center.z);

					if (j == 0)
						origin.x += skinThreshold;
					else if (j == rayCount)
						origin.x -= skinThreshold;

                    hitCount = Physics2D.RaycastNonAlloc(origin, new Vector2(0f, dir), hits, 1f, raycastMask, transform.position.z + 1.0f, transform.position.z - 1.0f);

                    if (hitCount > 0) {
						Debug.DrawRay(origin, new Vector2(0f, dir) * hits[0].distance, dir == -1 ? Color.magenta : Color.blue);
						numRayHit++;
					}

					// If the nearest hit does not block from this side, the second hit is used
					// when there is one; otherwise the ray is skipped.
					int toUse = 0;
					// If we hit and there's only one hit...
					if (hitCount != 0 && hits[0].collider != null) {
						int gid = (hits[0].collider.gameObject.GetInstanceID());
						DynamicObject d = PhysicsObjectManager.GetDynamicObject(gid);
						StaticObject s = PhysicsObjectManager.GetStaticObject(gid);

						if (
							(d && (layer & (dir == 1f ? d.collisionDown : d.collisionUp)) == 0)
							||
							(s && (layer & (dir == 1f ? s.collisionDown : s.collisionUp)) == 0)
						) {
							// If there are two hits just use the other
							if (hitCount > 1)
								toUse = 1;
							else
								continue;
						}
					}

					if (prevCollider == -1 || prevCollider != (hits[toUse].collider.GetInstanceID())) {
						if (hitCount != 0 && hits[toUse].collider != null) {
							prevCollider = hits[toUse].collider.GetInstanceID();

							// Get the collider
							DynamicObject d = PhysicsObjectManager.GetDynamicObject(hits[toUse].collider.gameObject.GetInstanceID());
							StaticObject s = PhysicsObjectManager.GetStaticObject(hits[toUse].collider.gameObject.GetInstanceID());

							if (d) {
								if ((layer & (dir == 1f ? d.collisionDown : d.collisionUp)) == 0)
									continue;
							}

							if (s) {
								if ((layer & (dir == 1f ? s.collisionDown : s.collisionUp)) == 0)
									continue;
							}

							// Going up
							if (dir == 1) {
								if ((thickness + velY) >= hits[toUse].distance + (d == null ? 0 : d.velocity.y)) {
									gap = hits[toUse].distance - thickness;

									if (gap < 0) {
										objectDelta.y = gap;
										gap = 0;
									} else if (gap < 0.001f)
										gap = 0;

									// When a pushed object cannot move at all, velMag reaches
									// exactly 0 and the object is flagged as jammed against the
									// load.
									if (d) {
										if (d.pushable) {
											float newVelY = d.CheckCollisionY((velY - gap));

											if (newVelY != (velY - gap)) {
												velMag = newVelY + gap;
												if (velMag == 0) {
													jammed = true;
												}
											}
										} else {
											velMag = gap;
										}
									} else {
										velMag = gap;

										if (velY > gap)
											jammed = true;
									}
									continue;
								}
							}

							// Going down
							if (dir == -1) {
								// The second clause also catches an object resting exactly on the
								// surface (distance equals thickness) while not moving up.
								if (
									(
										(-thickness + velY) <= -hits[toUse].distance +
										(d == null ? 0 : d.velocity.y)
									)
									||
									((hits[toUse].distance - thickness) == 0 && velY <= 0f)
								) {
									gap = -(hits[toUse].distance - thickness);

									if (gap > 0) {
										objectDelta.y = gap;
										gap = 0;
									} else if (gap > -0.001f)
										gap = 0;

									if (d) {
										// Landing on something bouncy replaces the velocity with
										// an upward bounceForce * 0.01, plays its sound, and stops
										// the rest of this collider's rays.
										if (d.isBouncy) {
											velMag = d.bounceForce * 0.01f;
											d.actionable.PlayAnimSound();
											break;
										} else {
											if (d.pushable) {
												float newVelY = d.CheckCollisionY((velY - gap));

												if (newVelY != (velY - gap)) {
													velMag = newVelY + gap;

													if (velMag == 0) {
														jammed = true;
														jammedAmount = newVelY;
													}

												}
											} else if (pushable && d.sticky && d.velocity.y != 0) {
												velMag = d.velocity.y;
											} else {
												velMag = gap;
											}

											// Carries horizontal motion of the supporting object
											// by running a horizontal check with its x velocity.
											if (d.velocity.x != 0)
												CheckCollisionX(d.velocity.x);
										}
									} else {
										velMag = gap;

										// Hitting static ground with more downward speed than the
										// gap allows records the excess as jammedAmount.
										if (velY < gap) {
											jammed = true;
											jammedAmount = (velY - gap);
										}
									}
								}
							}
						}
					}
				}
			}

			// Fraction of rays in the last collider's fan that hit anything; 3 hits out of 4 rays
			// gives 0.75.
			groundPercentage = 0;

			if (rayCount != 0)
				groundPercentage = numRayHit / (rayCount + 1);

			prevCollider = -1;

			velocity.y = velMag;

            return velMag;
		}

		public void UpdateGravityAndDrag()
		{
			if (!IsKinematic && interpolate) {
				// Apply gravity
				if (gravityEnabled && gravity != 0) {
					// Per-step gravity is gravity * 0.0001. Drag is only applied in this same
					// branch, so it needs gravity too.
					velocity.y += gravity * 0.01f * 0.01f;
					velocity.x = Mathf.MoveTowards(velocity.x, 0, drag * 0.01f * 0.01f);
				}
			}
		}

		/// <summary>
		/// Assuming isKinematic == false, adds a force by 'bumping' the object.
		/// </summary>
		/// <param name="force">Force.</param>
		public void AddForce(Vector3 force)
		{
			// Zero forces and kinematic objects are ignored.
			if (force == Vector3.zero || isKinematic) {
				return;
			}

			// If we're real time just move
			if (!interpolate)
				transform.position += force;
			// Add velocity
			else {
				// Only add this if gravity is enabled (in which case velocity is used)
				if (gravityEnabled && gravity != 0) {
					velocity += force;
				}
			}
		}

		public void Translate(float x)
		{
			if (x == 0)
				return;

			if (!interpolate) {
				transform.position += new Vector3(x, 0f, 0f);
			} else {
				// Adds one drag step ahead of time, so after UpdateGravityAndDrag removes it the
				// velocity is x. For example x = 0.05 is stored as 0.051.
				velocity.x = x + drag * 0.01f * 0.01f * Mathf.Sign(x);
			}
		}

		public void Translate(Vector3 v3)
		{
			if (v3 == Vector3.zero)
				return;

			// Logs a warning when this object is not kinematic.
			if (!isKinematic)
				Debug.LogWarning("Shouldn't be kinematic");

			if (!interpolate) {
				transform.position += v3;
			} else {
				velocity = v3;
			}
		}

		/// <summary>
		/// Call after the collision checks. Kinematic movers drop their velocity after applying it,
		/// so each step has to set it again.
		/// </summary>
		public void CommitRecordedVelocity()
		{
			if (interpolate) {
				transform.position += velocity + objectDelta;

				// Get rid of the velocity for moving platforms because they were scaled with their velocity in the colliders
				if (isKinematic)
					velocity = Vector3.zero;

				objectDelta = Vector3.zero;
			}

			if (currentState == -Vector3.one) {
				currentState = transform.position;
			}

			previousState = currentState;
			currentState = transform.position;
		}

		public void SetPosition(Vector3 position)
		{
			// Writing all three states makes a teleport show no in-between positions between the
			// old and new spots.
			transform.position = currentState = previousState = position;
		}

		public void ClearForces()
		{
			velocity = Vector3.zero;
		}

		public override string ToString()
		{
			// Text form of the velocity, built by PropertyV3Converter.
			return PropertyV3Converter.V3ToString(velocity);
		}
	}
}
