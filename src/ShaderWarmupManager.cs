/*
 * Draws each listed shader ahead of use with the keyword combinations its group asks for. On the
 * first LateUpdate it walks the global groups and then the local ones, putting each shader on one
 * shared material and drawing a one-triangle mesh for every keyword permutation. It then marks
 * itself done so the pass runs once. Keywords are switched globally, and after each group the
 * states recorded by ShaderSetupHelper are reapplied. Awake registers the singleton and builds the
 * mesh.
 */
using UnityEngine;

public class ShaderWarmupManager : SyberioExplicitSingletonComponent<ShaderWarmupManager>
{
	[System.Serializable]
	public class ShaderWarmupGroup
	{
		public Shader[] shaderList;
		/// <summary>
		/// Every shader in shaderList is drawn once per entry here; with no entries it is drawn
		/// once with the keywords as they stand.
		/// </summary>
		public MultiCompileList[] multiCompileList;
	}

	[System.Serializable]
	public class MultiCompileList
	{
		public string[] keywordsOn;
		public string[] keywordsOff;
		/// <summary>
		/// keywordsOn and keywordsOff apply to every draw of this entry; each cycled keyword is
		/// turned on alone for its own draw.
		/// </summary>
		public string[] keywordsCycled;
	}

	public ShaderWarmupGroup[] globalWarmupGroups;
	public ShaderWarmupGroup[] localWarmupGroups;

	public bool debugLogging = false;
	bool warmedUp = false;

	Material shaderMat;
	/// <summary>
	/// Built lazily from the first non-null shader found, global groups before local ones; it stays
	/// null when no group lists a shader.
	/// </summary>
	Material ShaderMat
	{
		get
		{
			if(shaderMat == null)
			{
				Shader curShader = null;

				if(globalWarmupGroups != null)
				{
					for(int i = 0; i < globalWarmupGroups.Length; i++)
					{
						// The curShader == null test in the inner loop stops at the first shader
						// found.
						if(globalWarmupGroups[i] != null && globalWarmupGroups[i].shaderList != null)
							for(int j = 0; curShader == null && j < globalWarmupGroups[i].shaderList.Length; j++)
								curShader = globalWarmupGroups[i].shaderList[j];
					}
				}
				if(curShader == null && localWarmupGroups != null)
				{
					for(int i = 0; i < localWarmupGroups.Length; i++)
					{
						if(localWarmupGroups[i] != null && localWarmupGroups[i].shaderList != null)
							for(int j = 0; curShader == null && j < localWarmupGroups[i].shaderList.Length; j++)
								curShader = localWarmupGroups[i].shaderList[j];
					}
				}
				if(curShader != null)
					shaderMat = new Material(curShader);
			}
			return shaderMat;
		}
	}

	/// <summary>
	/// Logs only when debugLogging is set; refObject, when given, is passed to Debug.Log as the
	/// context object.
	/// </summary>
	void Log(object messageObject, Object refObject = null)
	{
		if(debugLogging)
		{
			if(null != refObject)
			{
				Debug.Log("ShaderWarmupManager: " + messageObject.ToString(), refObject);
			}
			else
			{
				Debug.Log("ShaderWarmupManager: " + messageObject.ToString());
			}
		}
	}

	public override void Awake()
	{
		base.Awake();

		// triMesh is static, so one mesh is shared across instances and reused if another instance
		// wakes.
		if (triMesh == null)
		{
			triMesh = new Mesh();
			
			int[] triangles = new int[] { 0, 1, 2};
			
			Vector3[] vertices = new Vector3[] { new Vector3(1.0f, 1.0f), new Vector3(1.0f, -1.0f), new Vector3(-1.0f, 1.0f)};
			
			// Normals, UVs and tangents are filled in so shaders that read those vertex attributes
			// still get data.
			Vector3[] normals = new Vector3[] { new Vector3(1.0f,  1.0f), new Vector3(1.0f,  1.0f), new Vector3(1.0f,  1.0f)};
			
			Vector2[] uv = new Vector2[] { new Vector2(1.0f, 1.0f), new Vector2(1.0f, 1.0f), new Vector2(1.0f, 1.0f) };
			Vector4[] tangents = new Vector4[] {new Vector4(1.0f, 1.0f), new Vector4(1.0f, 1.0f), new Vector4(1.0f, 1.0f)};
			
			triMesh.vertices = vertices;
			triMesh.normals = normals;
			triMesh.uv = uv;
			triMesh.tangents = tangents;
			triMesh.triangles = triangles;
		}
	}

	void LateUpdate()
	{
		// Runs the warm-up once; warmedUp stays true after the first full pass.
		if(!warmedUp)
			WarmupShaders();
	}

	void WarmupShaderGroup (ShaderWarmupGroup warmupGroup, ref int shaders, ref int permutations)
	{
		for(int i = 0; i < warmupGroup.shaderList.Length; i++)
		{
			if(warmupGroup.shaderList[i] == null)
				continue;

			shaders++;
			// Every draw reuses the one material and changes only its shader.
			ShaderMat.shader = warmupGroup.shaderList[i];
			MultiCompileList mcl = null;

			if(warmupGroup.multiCompileList != null && warmupGroup.multiCompileList.Length > 0)
			{
				for(int j = 0; j < warmupGroup.multiCompileList.Length; j++)
				{
					mcl = warmupGroup.multiCompileList[j];

					if(mcl.keywordsOn != null)
					{
						for(int k = 0; k < mcl.keywordsOn.Length; k++)
						{
							SetKeyword(mcl.keywordsOn[k], true);
						}
					}
					if(mcl.keywordsOff != null)
					{
						for(int k = 0; k < mcl.keywordsOff.Length; k++)
						{
							SetKeyword(mcl.keywordsOff[k], false);
						}
					}

					// Example with cycled A, B, C: all are turned off, then A on and draw, B on
					// and A off and draw, C on and B off and draw, then C off, for three
					// permutations.
					if(mcl.keywordsCycled != null && mcl.keywordsCycled.Length > 0)
					{
						// disable all to cycle true properly
						for(int k = 0; k < mcl.keywordsCycled.Length; k++)
						{
							SetKeyword(mcl.keywordsCycled[k], false);
						}
						for(int k = 0; k < mcl.keywordsCycled.Length; k++)
						{
							SetKeyword(mcl.keywordsCycled[k], true);
							if(k > 0)
							{
								SetKeyword(mcl.keywordsCycled[k-1], false);
							}
							WarmupMaterial(ShaderMat, 0);
							permutations++;
						}
						// Turns the last cycled keyword off, so no cycled keyword stays enabled
						// after this entry.
						SetKeyword(mcl.keywordsCycled[mcl.keywordsCycled.Length - 1], false);
					}
					else
					{
						WarmupMaterial(ShaderMat, 0);
						permutations++;
					}
				}
			}
			else
			{
				WarmupMaterial(ShaderMat, 0);
				permutations++;
			}
		}

		// make sure enabled/disabled shader keywords are set properly when we're done
		for(int i = 0; i < ShaderSetupHelper.EnabledShaderKeywords.Count; i++)
		{
			// Keywords that appear in neither list keep whatever state the warm-up left them in.
			Shader.EnableKeyword(ShaderSetupHelper.EnabledShaderKeywords[i]);
		}
		for(int i = 0; i < ShaderSetupHelper.DisabledShaderKeywords.Count; i++)
		{
			Shader.DisableKeyword(ShaderSetupHelper.DisabledShaderKeywords[i]);
		}
	}

	void WarmupShaders ()
	{
		Log("Warming up global shaders...");
		float globalShaderStart = Time.realtimeSinceStartup;

		int shaders = 0;
		int permutations = 0;
		if(globalWarmupGroups != null)
		{
			for( int i = 0; i < globalWarmupGroups.Length; i++)
			{
				if(globalWarmupGroups[i] != null)
					WarmupShaderGroup(globalWarmupGroups[i], ref shaders, ref permutations);
			}
		}

		// shaders and permutations are reset below, so each log reports one phase only.
		Log(shaders + " Global Shaders with " + permutations + " permutations warmed up: " + (Time.realtimeSinceStartup - globalShaderStart) + "s");

		Log("Warming up local shaders...");
		float localShaderStart = Time.realtimeSinceStartup;

		shaders = 0;
		permutations = 0;
		if(localWarmupGroups != null)
		{
			for( int i = 0; i < localWarmupGroups.Length; i++)
			{
				if(localWarmupGroups[i] != null)
					WarmupShaderGroup(localWarmupGroups[i], ref shaders, ref permutations);
			}
		}

		Log(shaders + " Local Shaders with " + permutations + " permutations warmed up: " + (Time.realtimeSinceStartup - localShaderStart) + "s");

		// Set only after both phases finish.
		warmedUp = true;
	}
	
	private static Mesh triMesh = null;

	/// <summary>
	/// SetPass must come first so DrawMeshNow uses that material's pass; the returned draw time is
	/// ignored by the callers here.
	/// </summary>
	public float WarmupMaterial(Material mat, int pass = 0)
	{
		float start = Time.realtimeSinceStartup;
		mat.SetPass(pass);
		Graphics.DrawMeshNow(triMesh, Matrix4x4.identity);
		return Time.realtimeSinceStartup - start;
	}

	void SetKeyword(string keyword, bool on)
	{
		// Null or empty keyword entries are skipped.
		if(!string.IsNullOrEmpty(keyword))
		{
			if(on)
			{
				Shader.EnableKeyword(keyword);
			}
			else
			{
				Shader.DisableKeyword(keyword);
			}
		}
	}
}
