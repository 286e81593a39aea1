/*
 * Produces sentence embeddings locally. InitializeAsync loads the ONNX model and vocabulary, first
 * from the app package URI and otherwise from the app base directory. It then creates a session
 * and binding on the GPU or CPU and reports success through OnInitializeComplete. EmbedAsync needs
 * a successful initialization first. It encodes the text to a fixed length, binds three inputs,
 * evaluates, mean-pools over the unmasked tokens and L2-normalizes. One binding is shared and
 * rebound on every call, and EmbedManyAsync awaits each text in turn.
 */
using Microsoft.ML.Tokenizers;
using Windows.AI.MachineLearning;
using Windows.Storage;

namespace was.ai.tools
{
	/// <summary>
	/// Runs a MiniLM sentence-embedding ONNX model locally using Windows ML
	/// </summary>
	public sealed class MiniLmService : IDisposable
	{
		public event EventHandler<bool>? OnInitializeComplete;
		private LearningModel? _model;
		private LearningModelSession? _session;
		private LearningModelBinding? _binding;

		private BertTokenizer? _tokenizer;
		private bool _useInt64Inputs;
		public async Task InitializeAsync( bool preferGpu = true, bool useInt64Inputs = true, string onnxRelativePath = "Assets/model_quint8_avx2.onnx", string vocabRelativePath = "Assets/vocab.txt" )
		{
			bool result = true;
			_useInt64Inputs = useInt64Inputs;
			// Load model
			_model = await LoadModelAsync( onnxRelativePath );

			// Create session
			var kind = preferGpu ? LearningModelDeviceKind.DirectXHighPerformance : LearningModelDeviceKind.Cpu;
			try
			{
				var device = new LearningModelDevice( kind );
				_session = new LearningModelSession( _model, device );
				_binding = new LearningModelBinding( _session );

				_tokenizer = await CreateBertTokenizerAsync( vocabRelativePath );
			}
			catch ( Exception )
			{
				// A failure in device, session, binding or tokenizer setup does not throw. It only
				// makes the event report false.
				result = false;
			}

			OnInitializeComplete?.Invoke( this, result );
		}

		private async Task<LearningModel> LoadModelAsync( string relativePath )
		{
			try
			{
				// Backslashes become forward slashes so the relative path forms a valid ms-appx
				// URI. If the package lookup fails, the catch falls back to a plain file path.
				var file = await StorageFile.GetFileFromApplicationUriAsync( new Uri( "ms-appx:///" + relativePath.Replace( "\\", "/" ) ) );
				return await LearningModel.LoadFromStorageFileAsync( file );
			}
			catch
			{
				string full = System.IO.Path.Combine( AppContext.BaseDirectory, relativePath );
				if ( !System.IO.File.Exists( full ) )
					throw new System.IO.FileNotFoundException( $"ONNX model not found at '{full}'." );
				return LearningModel.LoadFromFilePath( full );
			}
		}
		private async Task<BertTokenizer> CreateBertTokenizerAsync( string vocabRelativePath )
		{
			string vocabPath;
			try
			{
				var file = await StorageFile.GetFileFromApplicationUriAsync( new Uri( "ms-appx:///" + vocabRelativePath.Replace( "\\", "/" ) ) );
				vocabPath = file.Path;
			}
			catch
			{
				// This fallback takes the path relative to the application base directory and
				// fails early if the vocabulary file is absent.
				vocabPath = Path.Combine( AppContext.BaseDirectory, vocabRelativePath );
				if ( !File.Exists( vocabPath ) )
					throw new FileNotFoundException( $"vocab.txt not found at '{vocabPath}'." );
			}

			var options = new BertOptions
			{
				// Match HuggingFace tokenizer behavior
				LowerCaseBeforeTokenization = true,
				ApplyBasicTokenization = true,
				ClassificationToken = "[CLS]",
				SeparatorToken = "[SEP]",
				PaddingToken = "[PAD]",
				MaskingToken = "[MASK]"
			};

			return await BertTokenizer.CreateAsync( vocabPath, options );
		}
		public async Task<float[]> EmbedAsync( string text, int maxSeqLen = 256 )
		{
			var (ids, mask, valid) = EncodeForMiniLm( text, maxSeqLen );

			// Build tensors (rank-2: float[1, seqLen])
			TensorInt64Bit? inputIds = null, attnMask = null, tokenTypeIds = null;
			TensorFloat? inputIdsF = null, attnMaskF = null, tokenTypeIdsF = null;
			// The element type is picked by the flag saved at initialization, so it must match the
			// model's declared input type. Every tensor has maxSeqLen elements because
			// EncodeForMiniLm pads or truncates to exactly that length.
			if ( _useInt64Inputs )
			{
				inputIds = TensorInt64Bit.CreateFromIterable( new long[] { 1, maxSeqLen }, ids.Select( i => ( long )i ) );
				attnMask = TensorInt64Bit.CreateFromIterable( new long[] { 1, maxSeqLen }, mask.Select( i => ( long )i ) );
				tokenTypeIds = TensorInt64Bit.CreateFromIterable( new long[] { 1, maxSeqLen }, Enumerable.Repeat( 0L, maxSeqLen ) );
			}
			else
			{
				inputIdsF = TensorFloat.CreateFromIterable( new long[] { 1, maxSeqLen }, ids.Select( i => ( float )i ) );
				attnMaskF = TensorFloat.CreateFromIterable( new long[] { 1, maxSeqLen }, mask.Select( i => ( float )i ) );
				tokenTypeIdsF = TensorFloat.CreateFromIterable( new long[] { 1, maxSeqLen }, Enumerable.Repeat( 0.0f, maxSeqLen ) );
			}

			// Bind by name (MiniLM ONNX input names are standard)
			if ( inputIds != null )
				_binding!.Bind( "input_ids", inputIds );
			else
				_binding?.Bind( "input_ids", inputIdsF! );
			if ( attnMask != null )
				_binding!.Bind( "attention_mask", attnMask );
			else
				_binding?.Bind( "attention_mask", attnMaskF! );
			if ( tokenTypeIds != null )
				_binding!.Bind( "token_type_ids", tokenTypeIds );
			else
				_binding?.Bind( "token_type_ids", tokenTypeIdsF! );

			// Evaluate
			var results = await _session!.EvaluateAsync( _binding!, "emb" );

			// The ONNX output is typically shape [1, seqLen, 384]. We’ll mean-pool over tokens where mask == 1.
			// Output tensor can be obtained as float[] with its logical shape:
			var outTensor = ( TensorFloat )results.Outputs["last_hidden_state"];

			// Copy to a flat array with known dims: [1, seqLen, hidden]
			var shape = outTensor.Shape; // e.g., [1, seqLen, 384]
			// The pooling loop reads mask[t] for each output position, so the output sequence
			// length must not exceed maxSeqLen.
			int seqLen = ( int )shape[1];
			int hidden = ( int )shape[2];

			var flat = outTensor.GetAsVectorView(); // IVectorView<float>
										  // Pooled output
			var pooled = new float[hidden];
			float maskSum = 0f;

			for ( int t = 0; t < seqLen; t++ )
			{
				if ( mask[t] == 0 ) continue;
				maskSum += 1f;
				// Hidden values are laid out token by token. For example, with hidden 384, token 2
				// occupies flat indices 768 to 1151.
				int baseIndex = t * hidden;
				for ( int h = 0; h < hidden; h++ )
				{
					pooled[h] += flat[baseIndex + h];
				}
			}
			// This guards the division. When CLS and SEP are present the count is at least 2.
			if ( maskSum == 0 ) maskSum = 1f;
			for ( int h = 0; h < hidden; h++ ) pooled[h] /= maskSum;

			// L2-normalize
			float norm = ( float )Math.Sqrt( pooled.Sum( v => v * v ) );
			// After normalizing, the vector has unit length, so a plain dot product with another
			// such vector equals their cosine similarity.
			if ( norm > 0 ) for ( int i = 0; i < pooled.Length; i++ ) pooled[i] /= norm;
			return pooled; // 384-dim L2-normalized embedding
		}

		public async Task<IReadOnlyList<float[]>> EmbedManyAsync( IEnumerable<string> texts )
		{
			var results = new List<float[]>();
			foreach ( var t in texts )
				results.Add( await EmbedAsync( t ) );
			return results;
		}

		public void Dispose()
		{
			_session?.Dispose();
			_model?.Dispose();
		}
		/// <summary>
		/// For example, with maxSeqLen 256, 300 tokens are cut to 254 and wrapped in CLS and SEP
		/// with no padding. Ten tokens give 12 mask ones followed by 244 PAD ids with mask zeros.
		/// The third value is always maxSeqLen, not the real token count.
		/// </summary>
		private (int[] input_ids, int[] attention_mask, int valid) EncodeForMiniLm( string text, int maxSeqLen )
		{
			// 1) Encode WITHOUT adding specials (we'll add exactly one CLS and one SEP)
			var idsList = _tokenizer?.EncodeToIds( text, addSpecialTokens: false, considerPreTokenization: true, considerNormalization: true ) ?? Array.Empty<int>();

			// 2) Extract special IDs from the tokenizer (mirrors BertTokenizer)
			int cls = _tokenizer?.ClassificationTokenId ?? 0;
			int sep = _tokenizer?.SeparatorTokenId ?? 0;
			int pad = _tokenizer?.PaddingTokenId ?? 0;

			// 3) Build input_ids = [CLS] + tokens(truncated) + [SEP]
			var list = new System.Collections.Generic.List<int>( maxSeqLen );
			list.Add( cls );

			int maxTokens = Math.Max( 0, maxSeqLen - 2 ); // reserve specials
			if ( idsList.Count > maxTokens )
			{
				list.AddRange( idsList.Take( maxTokens ) );
			}
			else
			{
				list.AddRange( idsList );
			}

			list.Add( sep );

			// 4) Attention mask mirrors Bert* tokenizers: [1]*length then pad
			var mask = Enumerable.Repeat( 1, list.Count ).ToList();

			while ( list.Count < maxSeqLen )
			{
				list.Add( pad );
				mask.Add( 0 );
			}

			return ( list.ToArray(), mask.ToArray(), maxSeqLen );
		}

	}
}
