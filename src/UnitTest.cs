/*
 * Runs one of several hand-written self-checks, chosen by a TestMode value, and reports each check
 * as a "[TEST] name...: PASS" or "FAIL" line. Most cases first plug a fresh ScreenPort into bus
 * slot 0 and write every result through Bus.Screen.Port; the Multikey case prints to Console
 * instead. Within a case the steps run in order and often depend on state left by earlier steps:
 * the temporary file in Preprocessor, and the frames and types of the one Stack instance in Stack.
 * The Value case also times the same 10000x10000 summation four ways and prints the elapsed
 * milliseconds after each result. Nothing has no case in the switch, so Test returns without
 * output.
 */
using libEmal;
using libEmal.Execution;
using libEmal.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Emal {
	/// <summary>
	/// Holds the static Test entry point and FakeObject, the Reference used by the Value checks.
	/// </summary>
	public class UnitTest {
		
		/// <summary>
		/// Each member selects one block in Test's switch. Adding a member does nothing until a
		/// matching case is added there.
		/// </summary>
		public enum TestMode {
			Nothing = 0, // draw nothing
			Value = 1, // test value class
			Stack = 2, // test stack
			Multikey = 3, // test multikey dictionary
			Screen = 4, // draw a pattern on screen
			Preprocessor = 5, // tests for preprocessing code
		}
		
		/// <summary>
		/// Checks are inline boolean expressions mapped to "PASS" or "FAIL"; nothing is returned
		/// and a false check does not stop later ones. Checks that expect an exception write FAIL
		/// right after the call that should have thrown, and PASS in the catch. An exception raised
		/// outside those try blocks ends the whole run.
		/// </summary>
		public static void Test(TestMode testMode) {

			switch(testMode) {
				// Exercises Module over both a disk file and inline text, its rejection of null or
				// missing sources, and LoadChain bookkeeping.
				case TestMode.Preprocessor: {

					// Must come before the first Write, because every result line goes through
					// Bus.Screen.
					Bus.Plug(0, new Ports.ScreenPort());

					// Declared outside the try because the file read-back check below compares
					// against it.
					String input = null;
					// Every line ends in "\n", so reading it line by line and adding "\n" after
					// each line rebuilds exactly this string.
					String input_words = "tipo sampleB\n  /* \n  *  @autore autore esempio\n */ \n";
						
					try {	
						
						// The trailing "\n" matters: the read-back loop adds "\n" after every
						// line, so the text only compares equal if the source also ends with one.
						input = "type sampleA\n  // @author sample writer\n";
						System.IO.File.WriteAllText("sampleA.emal",input);
						
						Bus.Screen.Port.Write(0,"[TEST] creating a basic primary sample...........:" + "PASS" + Environment.NewLine);
						
					} catch (Exception e) {
						
						Bus.Screen.Port.Write(0,"[TEST] creating a basic primary sample...........:" + "FAIL" + Environment.NewLine);
						
					}
					
					//passa, file by path
					Module module = new Module(new System.IO.FileInfo("sampleA.emal"));

					// Built up line by line from the module's stream, then compared with input.
					String content = "";
					
					String line;
					
					// ReadLine drops line terminators, so "\n" is added back after each line. For
					// example "type sampleA\n  // @author sample writer\n" reads as two lines and
					// rebuilds to the same string.
					using (var stream = module.GetStream())
					using (var reader = new System.IO.StreamReader(stream))
						while((line = reader.ReadLine()) != null)
							content += line + "\n";
			
					// Passes only when the text matches and the module reports that it reads from
					// a file.
					Bus.Screen.Port.Write(0,"[TEST] reading content from file.................:" + ((content == input) && module.IsFileStream ? "PASS" : "FAIL") + Environment.NewLine);
					
					// Built from a code string instead of a FileInfo, so the check below expects
					// IsFileStream to be false.
					Module module_w = new Module(input_words);
					
					String content_w = "";
					
					String line_w;
					
					using (var stream = module_w.GetStream())
					using (var reader = new System.IO.StreamReader(stream))
						while((line_w = reader.ReadLine()) != null)
							content_w += line_w + "\n";
					
					// Mirror of the file check: content must match and the module must not be
					// file-backed.
					Bus.Screen.Port.Write(0,"[TEST] reading content from code.................:" + ((content_w == input_words) && !module_w.IsFileStream ? "PASS" : "FAIL") + Environment.NewLine);
					
					try {
						
						// The cast picks the string constructor over the FileInfo one. A null
						// source is expected to throw, so reaching the next line counts as FAIL.
						Module module_fail = new Module((String)null);

						Bus.Screen.Port.Write(0,"[TEST] reading null content from code............:" + "FAIL" + Environment.NewLine);
						
					} catch (Exception e) {
						
						Bus.Screen.Port.Write(0,"[TEST] reading null content from code............:" + "PASS" + Environment.NewLine);
						
					}
					
					try {
						
						// A FileInfo for a file that is not there is expected to make the
						// constructor throw.
						Module module_missing_file = new Module(new System.IO.FileInfo("sampleNotExistent.emal"));
						
						Bus.Screen.Port.Write(0,"[TEST] reading content from not existent file....:" + "FAIL" + Environment.NewLine);
						
					} catch (Exception e) {
						
						Bus.Screen.Port.Write(0,"[TEST] reading content from not existent file....:" + "PASS" + Environment.NewLine);
						
					}
					
					try {
						
						// The input module is set apart from the modules added with Add. The check
						// expects Count to be 2 after two Adds, so InputModule is not counted in
						// it.
						LoadChain chain = new LoadChain();
						chain.InputModule = new Module("type sampleInput");
						
						Module chain_a = new Module("type sampleChainA");
						Module chain_b = new Module("type sampleChainB");
						
						chain.Add(chain_a);
						chain.Add(chain_b);
						
						// Each added module is fetched back by its own Index, read after Add, and
						// must return the same code. Any exception in this block is reported as
						// FAIL.
						Bus.Screen.Port.Write(0,"[TEST] load chain test...........................:" + ((chain.InputModule.Code == "type sampleInput") && (chain.Count == 2) && (chain.Get(chain_a.Index).Code == "type sampleChainA") && (chain.Get(chain_b.Index).Code == "type sampleChainB") ? "PASS" : "FAIL") + Environment.NewLine);
						
					} catch (Exception e) {
						
						Bus.Screen.Port.Write(0,"[TEST] load chain test...........................:" + "FAIL" + Environment.NewLine);
						
					}
					
					// Removes the sample file written at the start. File.Delete does not throw
					// when the file is already absent.
					System.IO.File.Delete("sampleA.emal");

					break;

				}
				// Draws a checkerboard of coloured spaces over the whole console, then places a
				// marker character and the cursor.
				case TestMode.Screen: {
					
					Bus.Plug(0, new Ports.ScreenPort());
					
					Bus.Screen.Port.Write(8,1L); //hide cursor since drawing takes long time
					Bus.Screen.Port.Write(2,1L); //clear the screen

					Bus.Screen.Port.Write(0,"ciao" + Environment.NewLine + Environment.NewLine); //print message above drawing

					Bus.Screen.Port.Write(9,1L); //enable mode to avoid flickering
					Bus.Screen.Port.Write(0, "hello" + Environment.NewLine); //print something to cancel draw
					
					// Filled by the Read calls below, and used as the loop bounds for the grid.
					long width;
					long height;
					Bus.Screen.Port.Read(4,out width); //get console width
					Bus.Screen.Port.Read(5,out height); //get console height
					
					Bus.Screen.Port.Write(17,0L); //disable mode to avoid flickering
					Bus.Screen.Port.Write(2,1L); //clear the screen
					
					// The foreground stays fixed. The background is chosen per cell in the loops.
					int foreground = 7;
					int background = 0;

					// Row and column parity choose one of four backgrounds: even/even 5, even/odd
					// 3, odd/even 6, odd/odd 4. For example, row 1 column 2 gets 6. The int
					// counters are compared against the long width and height.
					for(int i=0; i<height; i++) {
						for(int j=0; j<width; j++) {
							if((i%2)==0) {
								if((j%2)==0) {
									background = 5;
								} else {
									background = 3;
								}
							} else {
								if((j%2)==0) {
									background = 6;
								} else {
									background = 4;
								}
							}
							// Each cell is written as its own Event holding a space, its
							// coordinates and both colours, sent with port code 1.
							var screenChar = new Event();
							screenChar.KeyChar = ' ';
							screenChar.X = j;
							screenChar.Y = i;
							screenChar.ForegroundColor = foreground;
							screenChar.BackgroundColor = background;
							Bus.Screen.Port.Write(1,screenChar);
						}
					}
					
					// Written after the grid, so it overwrites the top-left cell with 'x' in
					// colours 7 on 0.
					var lastChar = new Event();
					lastChar.KeyChar = 'x';
					lastChar.X = 0;
					lastChar.Y = 0;
					lastChar.ForegroundColor = 7;
					lastChar.BackgroundColor = 0;
					
					Bus.Screen.Port.Write(1,lastChar);
					
					// Only X and Y are set on this Event before it is written with port code 10.
					var cursor = new Event();
					cursor.X = 12;
					cursor.Y = 22;
					
					Bus.Screen.Port.Write(10,cursor);
					Bus.Screen.Port.Write(19,1L);
					
					break;
				}
				// One Stack is driven through a fixed sequence, and every check depends on the
				// frames and types left by the steps before it, so reordering steps changes the
				// expected results.
				case TestMode.Stack: {
					
					Bus.Plug(0, new Ports.ScreenPort());

					// Load runs before the Stack is built on it, so the built-in types are already
					// present.
					Registry registry = new Registry();
					registry.Load();
							
					Stack stack = new Stack(registry);
					
					// The number of type frames before any custom type is created. The final check
					// compares against it to confirm that every custom type was removed.
					int types = stack.GetTypeFrames().Count();
					
					Bus.Screen.Port.Write(0,"[TEST] initial current frame is null...........:" + ((stack.GetCurrentFrame() == null) ? "PASS" : "FAIL") + Environment.NewLine);
						
					// Three plain Indents add three frames. Each Outdent(Frame.Type.Primary)
					// removes one, bringing the count back to 0.
					stack.Indent();
					stack.Indent();
					stack.Indent();
										
					Bus.Screen.Port.Write(0,"[TEST] simple block indent.....................:" + ((stack.GetFrames().Count()== 3) ? "PASS" : "FAIL") + Environment.NewLine);
						
					stack.Outdent(Frame.Type.Primary);
					stack.Outdent(Frame.Type.Primary);
					stack.Outdent(Frame.Type.Primary);
					
					Bus.Screen.Port.Write(0,"[TEST] simple block outdent....................:" + ((stack.GetFrames().Count()  == 0) ? "PASS" : "FAIL") + Environment.NewLine);
				
					// CreateType opens a data frame for the new type, and CreateVariable adds to
					// it a field with two names. Later checks read fields by either name, for
					// example Mammal's field by "età". Outdent(Data) closes the frame, but the
					// type frame must stay available through GetTypeFrame.
					stack.CreateType("Mammal",false);
					stack.CreateVariable("age","età",new IntegerValue(12));
					stack.Outdent(Frame.Type.Data);
					
					stack.CreateType("Cat", false);
					stack.Outdent(Frame.Type.Data);
					
					Bus.Screen.Port.Write(0,"[TEST] data type outdent.......................:" + ((stack.GetFrames().Count() == 0) ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] data type still alive...................:" + ((stack.GetTypeFrame("Mammal") != null && stack.GetTypeFrame("Cat") != null) ? "PASS" : "FAIL") + Environment.NewLine);
												
					stack.CreateType("Dog",false);
					stack.CreateVariable("name","nome",new TextValue("fido"));
					stack.Outdent(Frame.Type.Data);
					
					// Recreating an existing type with false as the second argument must throw. If
					// it does not, the Outdent keeps the frame count balanced for the later
					// checks.
					try {
						stack.CreateType("Dog",false);
						Bus.Screen.Port.Write(0,"[TEST] existing data type with no stretching...:" + "FAIL" + Environment.NewLine);
						stack.Outdent(Frame.Type.Data);
					} catch (Exception e) {
						Bus.Screen.Port.Write(0,"[TEST] existing data type with no stretching...:" + "PASS" + Environment.NewLine);
					}
					
					// With true the existing Dog type is opened again, and its stored field is
					// expected to read as "fido" both as a static field and as a plain variable.
					stack.CreateType("Dog",true);
					Bus.Screen.Port.Write(0,"[TEST] existing data type stretching read stat.:" + ((stack.ReadStaticField("Dog","name").AsText().innerString == "fido") ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] existing data type stretching read var..:" + ((stack.ReadVariable("name").AsText().innerString == "fido") ? "PASS" : "FAIL") + Environment.NewLine);
					
					// The type is deleted while its frame is still current. Static reads must then
					// fail, yet the open frame still answers ReadVariable and is still named Dog
					// until the Outdent below.
					stack.DeleteType("Dog");
					
					try {
						stack.ReadStaticField("Dog","name");
						Bus.Screen.Port.Write(0,"[TEST] deleted type read stat..................:" + "FAIL" + Environment.NewLine);
					} catch (Exception e) {
						Bus.Screen.Port.Write(0,"[TEST] deleted type read stat..................:" + "PASS" + Environment.NewLine);
					}
					
					Bus.Screen.Port.Write(0,"[TEST] deleted type read var...................:" + ((stack.ReadVariable("name").AsText().innerString == "fido") ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] current frame is Dog....................:" + ((stack.GetCurrentFrame().Name == "Dog") ? "PASS" : "FAIL") + Environment.NewLine);
						
					stack.Outdent(Frame.Type.Data);
					// After Dog's frame closes, Mammal's field is read by its second name and must
					// still hold 12.
					Bus.Screen.Port.Write(0,"[TEST] previous type read stat.................:" + ((stack.ReadStaticField("Mammal","età").AsLong() == 12) ? "PASS" : "FAIL") + Environment.NewLine);
					
					stack.DeleteType("Mammal");
					Bus.Screen.Port.Write(0,"[TEST] deleted type Mammal.....................:" + ((stack.GetTypeFrame("Mammal") == null) ? "PASS" : "FAIL") + Environment.NewLine);
					
					stack.DeleteType("Cat");
					Bus.Screen.Port.Write(0,"[TEST] deleted type Cat........................:" + ((stack.GetTypeFrame("Cat") == null) ? "PASS" : "FAIL") + Environment.NewLine);
						
					// After Dog, Mammal and Cat are deleted, the type frame count must equal the
					// baseline taken at the start.
					Bus.Screen.Port.Write(0,"[TEST] no more custom types....................:" + ((types == stack.GetTypeFrames().Count())  ? "PASS" : "FAIL") + Environment.NewLine);
					
					Bus.Screen.Port.Write(0,"[TEST] no more frames..........................:" + ((stack.GetFrames().Count()    == 0) ? "PASS" : "FAIL") + Environment.NewLine);
					
					Bus.Screen.Port.Write(0,"[TEST] current frame is null...................:" + ((stack.GetCurrentFrame() == null) ? "PASS" : "FAIL") + Environment.NewLine);
				
					// While Snake's frame is open, a field is readable both through the type and
					// as a variable. After Outdent only the type accessor works, and after
					// DeleteType neither does.
					stack.CreateType("Snake",false);
					stack.CreateVariable("default_kind","razza_default",new TextValue("viper"));
					stack.CreateVariable("average_length","lunghezza_media",new IntegerValue(2));
					
					Bus.Screen.Port.Write(0,"[TEST] read static field with type accessor....:" + ((stack.ReadStaticField("Snake","razza_default").AsText().innerString == "viper") ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] read static field with variable.........:" + ((stack.ReadVariable("razza_default").AsText().innerString == "viper") ? "PASS" : "FAIL") + Environment.NewLine);
					
					stack.Outdent(Frame.Type.Data);
					
					Bus.Screen.Port.Write(0,"[TEST] read static field with type accessor....:" + ((stack.ReadStaticField("Snake","razza_default").AsText().innerString == "viper") ? "PASS" : "FAIL") + Environment.NewLine);
					
					try {
						stack.ReadVariable("razza_default");
						Bus.Screen.Port.Write(0,"[TEST] read static field with variable.........:" + "FAIL" + Environment.NewLine);
					} catch (Exception e) {
						Bus.Screen.Port.Write(0,"[TEST] read static field with variable.........:" + "PASS" + Environment.NewLine);
					}
					
					stack.DeleteType("Snake");
					
					try {
						stack.ReadStaticField("Snake","razza_default");
						Bus.Screen.Port.Write(0,"[TEST] read static field with type accessor....:" + "FAIL" + Environment.NewLine);
					} catch (Exception e) {
						Bus.Screen.Port.Write(0,"[TEST] read static field with type accessor....:" + "PASS" + Environment.NewLine);
					}
					
					try {
						stack.ReadVariable("razza_default");
						Bus.Screen.Port.Write(0,"[TEST] read static field with variable.........:" + "FAIL" + Environment.NewLine);
					} catch (Exception e) {						
						Bus.Screen.Port.Write(0,"[TEST] read static field with variable.........:" + "PASS" + Environment.NewLine);
					}
					
					break;
				}
				// Covers shared versus copied conversions, unary and binary arithmetic, logical
				// and bitwise operators, equality, and four timed summation loops.
				case TestMode.Value: {
					
					Bus.Plug(0, new Ports.ScreenPort());
					
					TextValue text_a_orig 				= new TextValue("original");				
					// The implicit conversion is expected to share the original text: after the
					// original changes, text_x_impl reads "changed". The explicit conversion
					// is expected to be an independent copy that still reads "original".
					Value     text_x_impl 			= text_a_orig.ImplicitConvert(Registry.textType);
					Value     text_x_expl 			= text_a_orig.ExplicitConvert(Registry.textType);
					text_a_orig.AsText().innerString    = "changed";
					
					Bus.Screen.Port.Write(0,"[TEST] conOriTex....:" + ((text_a_orig.AsText().innerString == "changed")       ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] conImpTex....:" + ((text_x_impl.AsText().innerString == "changed")   ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] conExpTex....:" + ((text_x_expl.AsText().innerString == "original")  ? "PASS" : "FAIL") + Environment.NewLine);
					
					// The blob starts as the two bytes '@' and 'A'.
					BlobValue blob_a 				= new BlobValue(new byte[] { (byte)'@', (byte)'A' }); // binary value as BLOb
					// Same rule for blobs: the implicit result sees the later byte change ("AA"),
					// the explicit one keeps the old bytes ("@A"). The explicit conversion to text is
					// used only to read the bytes back.
					Value     blob_x_impl    	= blob_a.ImplicitConvert(Registry.blobType);
					Value     blob_x_expl    	= blob_a.ExplicitConvert(Registry.blobType);
					blob_a.AsByteArray ()[0]		= (byte)'A';
					
					// The explicit conversion to text turns the bytes into characters, so the
					// modified bytes {'A','A'} read as "AA".
					Bus.Screen.Port.Write(0,"[TEST] conOriBlo....:" + ((blob_a.ExplicitConvert(Registry.textType).AsText().innerString == "AA") ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] conImpBlo....:" + ((blob_x_impl.ExplicitConvert(Registry.textType).AsText().innerString == "AA") ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] conExpBlo....:" + ((blob_x_expl.ExplicitConvert(Registry.textType).AsText().innerString == "@A") ? "PASS" : "FAIL") + Environment.NewLine);
					
					// Fresh values are built before each group, so each group's expectations start
					// from 12 and 12.3 whatever the previous group did with the old objects.
					IntegerValue int_a 	= new IntegerValue(12L);  //12      Types.Integer
					DecimalValue dec_b	= new DecimalValue(12.3M); //12.3    Types.Decimal
					
					// Increment adds one and keeps the kind: 12 gives 13 as a long, and 12.3 gives
					// 13.3 as a decimal.
					Bus.Screen.Port.Write(0,"[TEST] ariIncInt....:" + ((int_a.Increment().AsLong() == 13) 			           ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariIncRea....:" + ((dec_b.Increment().AsDecimal() == 13.3M)         ? "PASS" : "FAIL") + Environment.NewLine);
					
					int_a 	= new IntegerValue(12L);  //12      Types.Integer
					dec_b	= new DecimalValue(12.3M); //12.3    Types.Decimal
					
					// Unary Plus must give back the same number: 12 and 12.3.
					Bus.Screen.Port.Write(0,"[TEST] ariUplInt....:" + ((int_a.Plus().AsLong() == 12) 			           ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariUplRea....:" + ((dec_b.Plus().AsDecimal() == 12.3M)         ? "PASS" : "FAIL") + Environment.NewLine);
					
					// Operands for the binary Plus checks. In text concatenation void adds
					// nothing, true adds "1", and numbers add their decimal form. The receiver's
					// text comes first, then the argument's.
					VoidValue void_a 		= new VoidValue(); 			// no value Types.Void
					LogicalValue logical_b 	= new LogicalValue(true);	// boolean value as byte Types.Logical
					TextValue text_c 		= new TextValue("hello");	// string value as char array Types.Text
					IntegerValue int_d 		= new IntegerValue(12L);		// integer decimal Types.Integer
					DecimalValue dec_e		= new DecimalValue(11.3M);   // real decimal Types.Decimal
					BlobValue blob_f 		= new BlobValue(new byte[] { (byte)'@' }); // binary value as BLOb Types.Blob
					// FakeObject.ToString formats 13 as "Reference(0x000d)", which is the text the
					// reference concatenation checks expect. o_c has no referenced object and is
					// expected to add nothing.
					ReferenceValue o_a 		= new ReferenceValue(0x46,new FakeObject(13)); //object reference to 13, captured by primary context 0x46 (70)
					ReferenceValue o_c  	= new ReferenceValue(0x47,null); // object out of context with no reference 0x47 (71)
					
					Bus.Screen.Port.Write(0,"[TEST] ariPluVoiTex.:" + ((void_a.Plus(text_c).AsText().innerString == "hello")   ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariPluTexVoi.:" + ((text_c.Plus(void_a).AsText().innerString == "hello")   ? "PASS" : "FAIL") + Environment.NewLine);
					
					Bus.Screen.Port.Write(0,"[TEST] ariPluLogTex.:" + ((logical_b.Plus(text_c).AsText().innerString == "1hello")   ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariPluTexLog.:" + ((text_c.Plus(logical_b).AsText().innerString == "hello1")   ? "PASS" : "FAIL") + Environment.NewLine);
					
					// Mixed integer and decimal operands give a decimal: 12 + 11.3 = 23.3 in
					// either order. 12 + 12 stays an integer, 24.
					Bus.Screen.Port.Write(0,"[TEST] ariPluIntInt.:" + ((int_d.Plus(int_d).AsLong() == 24) 			           ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariPluIntRea.:" + ((int_d.Plus(dec_e).AsDecimal() == 23.3M)         ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariPluReaInt.:" + ((dec_e.Plus(int_d).AsDecimal() == 23.3M)         ? "PASS" : "FAIL") + Environment.NewLine);
					
					Bus.Screen.Port.Write(0,"[TEST] ariPluIntTex.:" + ((int_d.Plus(text_c).AsText().innerString == "12hello")   ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariPluTexInt.:" + ((text_c.Plus(int_d).AsText().innerString == "hello12")   ? "PASS" : "FAIL") + Environment.NewLine);
					
					Bus.Screen.Port.Write(0,"[TEST] ariPluReaRea.:" + ((dec_e.Plus(dec_e).AsDecimal() == 22.6M) 			   ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariPluReaTex.:" + ((dec_e.Plus(text_c).AsText().innerString == "11.3hello")   ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariPluTexRea.:" + ((text_c.Plus(dec_e).AsText().innerString == "hello11.3")   ? "PASS" : "FAIL") + Environment.NewLine);
					
					Bus.Screen.Port.Write(0,"[TEST] ariPluTexTex.:" + ((text_c.Plus(text_c).AsText().innerString == "hellohello")   ? "PASS" : "FAIL") + Environment.NewLine);
					
					// Blob concatenation is compared through ToString. "@" plus "@" gives "@@",
					// and a blob with text keeps the operand order.
					Bus.Screen.Port.Write(0,"[TEST] ariPluBloBlo.:" + ((blob_f.Plus(blob_f).ToString() == "@@")   ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariPluBloTex.:" + ((blob_f.Plus(text_c).ToString() == "@hello")   ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariPluTexBlo.:" + ((text_c.Plus(blob_f).ToString() == "hello@")   ? "PASS" : "FAIL") + Environment.NewLine);

					Bus.Screen.Port.Write(0,"[TEST] ariPluObjTex.:" + ((o_a.Plus(text_c).ToString() == "Reference(0x000d)hello")   ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariPluTexObj.:" + ((text_c.Plus(o_a).ToString() == "helloReference(0x000d)")   ? "PASS" : "FAIL") + Environment.NewLine);

					Bus.Screen.Port.Write(0,"[TEST] ariPluNobTex.:" + ((o_c.Plus(text_c).ToString() == "hello")   ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariPluTexNob.:" + ((text_c.Plus(o_c).ToString() == "hello")   ? "PASS" : "FAIL") + Environment.NewLine);
					
					int_a 	= new IntegerValue(12L);  //12      Types.Integer
					dec_b	= new DecimalValue(12.3M); //12.3    Types.Decimal

					Bus.Screen.Port.Write(0,"[TEST] ariDecInt....:" + ((int_a.Decrement().AsLong() == 11) 			           ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariDecRea....:" + ((dec_b.Decrement().AsDecimal() == 11.3M)         ? "PASS" : "FAIL") + Environment.NewLine);
					
					int_a 	= new IntegerValue(12L);  //12      Types.Integer
					dec_b	= new DecimalValue(12.3M); //12.3    Types.Decimal
					
					// Unary Minus negates: 12 becomes -12 and 12.3 becomes -12.3.
					Bus.Screen.Port.Write(0,"[TEST] ariUmiInt....:" + ((int_a.Minus().AsLong() == -12) 			           ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariUmiRea....:" + ((dec_b.Minus().AsDecimal() == -12.3M)         ? "PASS" : "FAIL") + Environment.NewLine);
					
					int_a 	= new IntegerValue(12L);  //12      Types.Integer
					dec_b	= new DecimalValue(12.3M); //12.3    Types.Decimal
					
					// 12 - 12.3 = -0.3 and 12.3 - 12 = 0.3, so operand order decides the sign.
					Bus.Screen.Port.Write(0,"[TEST] ariMinIntInt.:" + ((int_a.Minus(int_a).AsLong() == 0) 			           ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariMinIntRea.:" + ((int_a.Minus(dec_b).AsDecimal() == -0.3M)         ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariMinReaInt.:" + ((dec_b.Minus(int_a).AsDecimal() == 0.3M)         ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariMinReaRea.:" + ((dec_b.Minus(dec_b).AsDecimal() == 0M)         ? "PASS" : "FAIL") + Environment.NewLine);
					
					int_a 	= new IntegerValue(4L);  //4      Types.Integer
					dec_b	= new DecimalValue(2.5M); //2.5    Types.Decimal
					
					// With 4 and 2.5: 4^4 = 256, 4^2.5 = 32, 2.5^4 = 39.0625. The decimal-decimal
					// case needs an exact decimal match, so a failure prints the value that was
					// actually produced.
					Bus.Screen.Port.Write(0,"[TEST] ariExpIntInt.:" + ((int_a.Exponent(int_a).AsLong() == 256) 			           ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariExpIntRea.:" + ((int_a.Exponent(dec_b).AsDecimal() == 32)         ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariExpReaInt.:" + ((dec_b.Exponent(int_a).AsDecimal() == 39.0625M)         ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariExpReaRea.:" + ((dec_b.Exponent(dec_b).AsDecimal() == 9.88211768802618M)         ? "PASS" : "FAIL, expected: 9.88211768802618M, arrived:" + dec_b.Exponent(dec_b).AsDecimal()) + Environment.NewLine);

					int_a 	= new IntegerValue(3L);  //3      Types.Integer
					dec_b	= new DecimalValue(12.3M); //12.3    Types.Decimal
					text_c	= new TextValue("hello"); //hello    Types.Text
					
					// Star multiplies numbers (3*12.3 = 36.9, 12.3*12.3 = 151.29). Text times an
					// integer repeats the text: "hello" three times.
					Bus.Screen.Port.Write(0,"[TEST] ariStaIntInt.:" + ((int_a.Star(int_a).AsLong() == 9) 			           ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariStaIntRea.:" + ((int_a.Star(dec_b).AsDecimal() == 36.9M)         ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariStaReaInt.:" + ((dec_b.Star(int_a).AsDecimal() == 36.9M)         ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariStaReaRea.:" + ((dec_b.Star(dec_b).AsDecimal() == 151.29M)         ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariStaTexInt.:" + ((text_c.Star(int_a).AsText().innerString == "hellohellohello")         ? "PASS" : "FAIL") + Environment.NewLine);
					
					int_a 	= new IntegerValue(4L);  //4      Types.Integer
					dec_b	= new DecimalValue(2.5M); //2.5    Types.Decimal
					
					// Slash with 4 and 2.5: 4/4 = 1, 4/2.5 = 1.6, 2.5/4 = 0.625, 2.5/2.5 = 1.
					Bus.Screen.Port.Write(0,"[TEST] ariSlaIntInt.:" + ((int_a.Slash(int_a).AsLong() == 1) 			           ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariSlaIntRea.:" + ((int_a.Slash(dec_b).AsDecimal() == 1.6M)         ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariSlaReaInt.:" + ((dec_b.Slash(int_a).AsDecimal() == 0.625M)         ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariSlaReaRea.:" + ((dec_b.Slash(dec_b).AsDecimal() == 1M)         ? "PASS" : "FAIL") + Environment.NewLine);
					
					int_a 	= new IntegerValue(4L);  //4      Types.Integer
					dec_b	= new DecimalValue(2.5M); //2.5    Types.Decimal
					
					// Percent is the remainder: 4 % 2.5 = 1.5, and 2.5 % 4 = 2.5 because the
					// divisor is larger.
					Bus.Screen.Port.Write(0,"[TEST] ariModIntInt.:" + ((int_a.Percent(int_a).AsLong() == 0) 			           ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariModIntRea.:" + ((int_a.Percent(dec_b).AsDecimal() == 1.5M)         ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariModReaInt.:" + ((dec_b.Percent(int_a).AsDecimal() == 2.5M)         ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] ariModReaRea.:" + ((dec_b.Percent(dec_b).AsDecimal() == 0M)         ? "PASS" : "FAIL") + Environment.NewLine);
					
					logical_b = new LogicalValue(true); 

					Bus.Screen.Port.Write(0,"[TEST] logNotLog....:" + ((logical_b.Not().AsBool() == false) 			           ? "PASS" : "FAIL") + Environment.NewLine);

					LogicalValue logical_c = new LogicalValue(true);
					LogicalValue logical_d = new LogicalValue(false);

					Bus.Screen.Port.Write(0,"[TEST] logAndLogLog.:" + ((logical_c.And(logical_d).AsBool() == false) 			           ? "PASS" : "FAIL") + Environment.NewLine);

					LogicalValue logical_e = new LogicalValue(true);
					LogicalValue logical_f = new LogicalValue(false);

					Bus.Screen.Port.Write(0,"[TEST] logOrLogLog..:" + ((logical_e.Or(logical_f).AsBool() == true) 			           ? "PASS" : "FAIL") + Environment.NewLine);
					
					IntegerValue int_g = new IntegerValue(100);

					// Bitwise not of 100 in two's complement is -(100+1) = -101.
					Bus.Screen.Port.Write(0,"[TEST] bitNotInt....:" + ((int_g.BitwiseNot().AsLong() == -101) 			           ? "PASS" : "FAIL") + Environment.NewLine);

					IntegerValue int_h = new IntegerValue(100);
					IntegerValue int_i = new IntegerValue(80);

					// 100 is 1100100 and 80 is 1010000 in binary, so AND keeps only 1000000, which
					// is 64.
					Bus.Screen.Port.Write(0,"[TEST] bitAndIntInt.:" + ((int_h.BitwiseAnd(int_i).AsLong() == (100 & 80)) 			           ? "PASS" : "FAIL") + Environment.NewLine);

					IntegerValue int_j = new IntegerValue(100);
					IntegerValue int_k = new IntegerValue(400);

					// 100 and 400 have no set bits in common, so OR gives their sum, 500.
					Bus.Screen.Port.Write(0,"[TEST] bitOrIntInt..:" + ((int_j.BitwiseOr(int_k).AsLong() == (100 | 400)) 			           ? "PASS" : "FAIL") + Environment.NewLine);

					IntegerValue int_l = new IntegerValue(100);
					IntegerValue int_m = new IntegerValue(64);

					// 100 XOR 64 clears the 64 bit and leaves 36.
					Bus.Screen.Port.Write(0,"[TEST] bitXorIntInt.:" + ((int_l.BitwiseXor(int_m).AsLong() == (100 ^ 64)) 			           ? "PASS" : "FAIL") + Environment.NewLine);
					
					IntegerValue int_n = new IntegerValue(100);
					IntegerValue int_o = new IntegerValue(2);
					
					// A left shift by 2 multiplies by 4 (100 becomes 400). The right shift below
					// divides by 4 (100 becomes 25).
					Bus.Screen.Port.Write(0,"[TEST] bitLshIntInt.:" + ((int_n.LeftShift(int_o).AsLong() == 400) 			           ? "PASS" : "FAIL") + Environment.NewLine);
					
					IntegerValue int_p = new IntegerValue(100);
					IntegerValue int_q = new IntegerValue(2);
					
					Bus.Screen.Port.Write(0,"[TEST] bitRshIntInt.:" + ((int_p.RightShift(int_q).AsLong() == 25) 			           ? "PASS" : "FAIL") + Environment.NewLine);
					
					// One FakeObject is shared by o_e and o_d, so those two references are
					// expected to compare equal. References with no object equal each other but
					// not a reference that has one.
					Reference ref_e = new FakeObject (13);
					
					// Two generic values holding 12 must compare equal. A generic value holding
					// null must not equal one holding 12.
					GenericValue gen_a = new GenericValue(12); // generic value to any internal representation GENE
					GenericValue gen_b = new GenericValue(null); // assigned with no value GENE

					VoidValue void_c = new VoidValue(); // no value Types.Void
					LogicalValue logical_g = new LogicalValue(true); // boolean value as byte Types.Logical
					TextValue text_d = new TextValue("hello"); // string value as char array Types.Text
					IntegerValue int_r = new IntegerValue(12L); // integer decimal Types.Integer
					DecimalValue dec_f = new DecimalValue(12.0M); // real decimal Types.Decimal
					BlobValue blob_g = new BlobValue(new byte[] { (byte)'@' }); // binary value as BLOb Types.Blob
					
					ReferenceValue o_e = new ReferenceValue(0x46,ref_e); //object reference to ref_e, captured by primary context 0x46 (70)
					ReferenceValue o_h  = new ReferenceValue(0x47,null); // object out of context with no reference 0x47 (71)

					GenericValue gen_c = new GenericValue(12); // generic value to any internal representation GENE
					GenericValue gen_d = new GenericValue(null); // assigned with no value GENE
					
					VoidValue void_b = new VoidValue(); // no value Types.Void
					LogicalValue logical_j = new LogicalValue(true); // boolean value as byte Types.Logical
					TextValue text_f = new TextValue("hello"); // string value as char array Types.Text
					IntegerValue int_s = new IntegerValue(12L); // integer decimal Types.Integer
					DecimalValue dec_h = new DecimalValue(12.0M); // real decimal Types.Decimal
					BlobValue blob_i = new BlobValue(new byte[] { (byte)'@' }); // binary value as BLOb Types.Blob
					
					ReferenceValue o_d = new ReferenceValue(0x46,ref_e); //object reference to ref_e, captured by primary context 0x46 (70)
					ReferenceValue o_f  = new ReferenceValue(0x47,null); // object out of context with no reference 0x47 (71)
					
					Bus.Screen.Port.Write(0,"[TEST] equEqlVoiVoi.:" + ((void_c.Equal(void_b).AsBool() == true)        ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equEqlLogLog.:" + ((logical_g.Equal(logical_j).AsBool() == true)  ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equEqlIntInt.:" + ((int_r.Equal(int_s).AsBool() == true)          ? "PASS" : "FAIL") + Environment.NewLine);
					// Equality crosses numeric kinds: integer 12 equals decimal 12.0 in both
					// directions.
					Bus.Screen.Port.Write(0,"[TEST] equEqlIntRea.:" + ((int_r.Equal(dec_h).AsBool() == true)          ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equEqlReaInt.:" + ((dec_f.Equal(int_s).AsBool() == true)          ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equEqlReaRea.:" + ((dec_f.Equal(dec_h).AsBool() == true)          ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equEqlTxtTxt.:" + ((text_d.Equal(text_f).AsBool() == true)        ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equEqlBloBlo.:" + ((blob_g.Equal(blob_i).AsBool() == true)        ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equEqlObjObj.:" + ((o_e.Equal(o_d).AsBool() == true)              ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equEqlObjNob.:" + ((o_e.Equal(o_f).AsBool() == false)             ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equEqlNobObj.:" + ((o_h.Equal(o_d).AsBool() == false)             ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equEqlNobNob.:" + ((o_h.Equal(o_f).AsBool() == true)              ? "PASS" : "FAIL") + Environment.NewLine);
					
					// A reference never equals void, in either operand order.
					Bus.Screen.Port.Write(0,"[TEST] equEqlObjVoi.:" + ((o_e.Equal(void_b).AsBool() == false)           ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equEqlVoiObj.:" + ((void_c.Equal(o_d).AsBool() == false)           ? "PASS" : "FAIL") + Environment.NewLine);
					
					Bus.Screen.Port.Write(0,"[TEST] equEqlGenGen.:" + ((gen_a.Equal(gen_c).AsBool() == true)           ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equEqlGenNge.:" + ((gen_a.Equal(gen_d).AsBool() == false)          ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equEqlGenVoi.:" + ((gen_a.Equal(void_b).AsBool() == false)          ? "PASS" : "FAIL") + Environment.NewLine);
					
					// A second, independent set of operands for the NotEqual checks. The expected
					// results are the negation of the matching Equal checks.
					Reference ref_a = new FakeObject (13);
					
					VoidValue void_g = new VoidValue(); // no value Types.Void
					LogicalValue logical_h = new LogicalValue(true); // boolean value as byte Types.Logical
					TextValue text_i = new TextValue("hello"); // string value as char array Types.Text
					IntegerValue int_t = new IntegerValue(12L); // integer decimal Types.Integer
					DecimalValue dec_k = new DecimalValue(12.0M); // real decimal Types.Decimal
					BlobValue blob_l = new BlobValue(new byte[] { (byte)'@' }); // binary value as BLOb Types.Blob
					ReferenceValue o_g = new ReferenceValue(0x46,ref_a); //object reference to ref_a, captured by primary context 0x46 (70)
					ReferenceValue o_i  = new ReferenceValue(0x47,null); // object out of context with no reference 0x47 (71)

					VoidValue void_h = new VoidValue(); // no value Types.Void
					LogicalValue logical_i = new LogicalValue(true); // boolean value as byte Types.Logical
					TextValue text_l = new TextValue("hello"); // string value as char array Types.Text
					IntegerValue int_u = new IntegerValue(12L); // integer decimal Types.Integer
					DecimalValue dec_n = new DecimalValue(12.0M); // real decimal Types.Decimal
					BlobValue blob_o = new BlobValue(new byte[] { (byte)'@' }); // binary value as BLOb Types.Blob
					ReferenceValue o_j = new ReferenceValue(0x46,ref_a); //object reference to ref_a, captured by primary context 0x46 (70)
					ReferenceValue o_l  = new ReferenceValue(0x47,null); // object out of context with no reference 0x47 (71)
					
					Bus.Screen.Port.Write(0,"[TEST] equNeqVoiVoi.:" + ((void_g.NotEqual(void_h).AsBool() == false)           ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equNeqLogLog.:" + ((logical_h.NotEqual(logical_i).AsBool() == false)      ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equNeqIntInt.:" + ((int_t.NotEqual(int_u).AsBool() == false)              ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equNeqIntRea.:" + ((int_t.NotEqual(dec_n).AsBool() == false)              ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equNeqReaInt.:" + ((dec_k.NotEqual(int_u).AsBool() == false)              ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equNeqReaRea.:" + ((dec_k.NotEqual(dec_n).AsBool() == false)              ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equNeqTxtTxt.:" + ((text_i.NotEqual(text_l).AsBool() == false)            ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equNeqBloBlo.:" + ((blob_l.NotEqual(blob_o).AsBool() == false)            ? "PASS" : "FAIL") + Environment.NewLine);

					Bus.Screen.Port.Write(0,"[TEST] equNeqObjObj.:" + ((o_g.NotEqual(o_j).AsBool() == false)            ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equNeqObjNob.:" + ((o_g.NotEqual(o_l).AsBool() == true)             ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equNeqNobObj.:" + ((o_i.NotEqual(o_j).AsBool() == true)             ? "PASS" : "FAIL") + Environment.NewLine);
					Bus.Screen.Port.Write(0,"[TEST] equNeqNobNob.:" + ((o_i.NotEqual(o_l).AsBool() == false)            ? "PASS" : "FAIL") + Environment.NewLine);
					
					// native booster

					long start =  Bus.ToUnixTimeMilliseconds();
					// Held in a long because the total, 999,900,000,000, exceeds the int range.
					// Each i+j is at most 19998, so num fits in an int.
					long sum = 0;
					int count = 10000;

					// Each value from 0 to 9999 appears 10000 times as i and 10000 times as j. 2 *
					// 10000 * 49,995,000 = 999,900,000,000, which is the expected sum in all four
					// timed runs.
					for(int i=0;i<count;i++) {
						for(int j=0;j<count;j++) {
							int num = i+j;
							sum+=num;
						}
					}

					long stop =  Bus.ToUnixTimeMilliseconds();
					long time = stop - start;
					
					// The elapsed milliseconds are printed after PASS or FAIL, for comparison with
					// the runs below.
					Bus.Screen.Port.Write(0,"[TIME] sum " + count + "x" + count + " pure c#........:" + ((sum == 999900000000L) ? "PASS" : "FAIL") + " " + time + Environment.NewLine);
					
					//object booster
					
					long start_ot = Bus.ToUnixTimeMilliseconds();
					
					// The same double loop through Value objects. Less(...).AsBool() controls each
					// loop and Increment's result is assigned back each pass. The label prints
					// counter_t through its ToString.
					Value sum_ot = new IntegerValue(0);
					Value counter_t = new IntegerValue(count);

					for(Value i = new IntegerValue(0);i.Less(counter_t).AsBool();i=i.Increment()) {
						for(Value j = new IntegerValue(0);j.Less(counter_t).AsBool();j=j.Increment()) {
							Value num = i.Plus(j);
							sum_ot=sum_ot.Plus(num);
						}
					}

					long stop_ot = Bus.ToUnixTimeMilliseconds();
					long time_ot = stop_ot - start_ot;
					
					Bus.Screen.Port.Write(0,"[TIME] sum " + counter_t + "x" + counter_t + " inherit+gener..:" + ((sum_ot.AsLong() == 999900000000L) ? "PASS" : "FAIL") + " " + time_ot + Environment.NewLine);
					
					//prooftype

					long start_tt = Bus.ToUnixTimeMilliseconds();
					
					// The same computation with TaggedValue7, built through From and using the
					// same instance operators as Value.
					TaggedValue7 sum_tt = TaggedValue7.From(0);
					TaggedValue7 counter_t7 = TaggedValue7.From(count);

					for(TaggedValue7 i = TaggedValue7.From(0);i.Less(counter_t7).AsBool();i=i.Increment()) {
						for(TaggedValue7 j = TaggedValue7.From(0);j.Less(counter_t7).AsBool();j=j.Increment()) {
							TaggedValue7 num = i.Plus(j);
							sum_tt=sum_tt.Plus(num);
						}
					}

					long stop_tt =  Bus.ToUnixTimeMilliseconds();
					long time_tt = stop_tt - start_tt;
					
					Bus.Screen.Port.Write(0,"[TIME] sum " + counter_t7.AsLong() + "x" + counter_t7.AsLong() + " proof-struct...:" + ((sum_tt.AsLong() == 999900000000L) ? "PASS" : "FAIL") + " " + time_tt + Environment.NewLine);
										
					//objecttype

					long start_st = Bus.ToUnixTimeMilliseconds();
					
					// Fourth run with TaggedValue10 through static helpers; the first constructor
					// argument is the integer type in every instance here and must stay equal across
					// operands. The result is read from the raw value field cast to long.
					TaggedValue10 sum_st = new TaggedValue10(Registry.integerType,0L);
					TaggedValue10 counter_t10 = new TaggedValue10(Registry.integerType,(long)count);

					// Comparison, increment and addition go through static TaggedValue10 helpers
					// that return new instances, which are assigned back each pass.
					for(TaggedValue10 i = new TaggedValue10(Registry.integerType,0L);TaggedValue10.Less(i, counter_t10);i=TaggedValue10.Increment(i)) {
						for(TaggedValue10 j = new TaggedValue10(Registry.integerType,0L);TaggedValue10.Less(j, counter_t10);j = TaggedValue10.Increment(j)) {
							TaggedValue10 num = TaggedValue10.Plus(i, j);
							sum_st = TaggedValue10.Plus(sum_st, num);
						}
					}

					long stop_st = Bus.ToUnixTimeMilliseconds();

					long time_st = stop_st - start_st;
					
					// The label prints counter_t10 through its ToString. The sum is checked
					// through its value field cast to long.
					Bus.Screen.Port.Write(0,"[TIME] sum " + counter_t10 + "x" + counter_t10 + " obj+struct..:" + (((long)sum_st.value == 999900000000L) ? "PASS" : "FAIL") + " " + time_st + Environment.NewLine);	
					
					break;
				}
				// No ScreenPort is plugged for this case. All output goes straight to Console.
				case TestMode.Multikey: {
					
					MultiKeyDictionary<String,Value> dictionary = new MultiKeyDictionary<String,Value>();

					// Each entry has a primary key and a sub key; test2 is added with a null sub
					// key. The indexer takes either kind of key: test0 is replaced by its primary
					// key and example 1 by its sub key.
					dictionary.Add("test0","prova0",new TextValue("@ This is the Example 0 @"));
					dictionary.Add("test1","prova1",new TextValue("@ This is the Example 1 @"));
					dictionary.Add("test2",null,new TextValue("@ This is the Example 2 @"));
					dictionary.Add("test3","prova3",new TextValue("@ This is the Example 3 @"));
					dictionary.Add("test4","prova4",new TextValue("@ This is the Example 4 @"));
					
					dictionary["test0"] = new TextValue("#replaced example 0 by primary key");
					dictionary["prova1"] = new TextValue("#replaced example 1 by sub key");
					
					// Remove is called once with a primary key and once with a sub key.
					dictionary.Remove("test3");
					dictionary.Remove("prova4");
					
					// Every key is looked up again through the indexer, so the first loop resolves
					// primary keys and the second resolves sub keys.
					foreach(String k in dictionary.Keys)
						Console.WriteLine(k + " => " + dictionary[k].AsText().innerString);
					
					foreach(String k in dictionary.AlternativeKeys)
						Console.WriteLine(k + " => " + dictionary[k].AsText().innerString);
						
					Dictionary<String,String> normalDictionary = new Dictionary<String,String>();
					
					normalDictionary.Add("test1","esempio1");

					dictionary.Clear();
					normalDictionary.Clear();
					
					//booster

					int times = 1000000;
					
					// Times three phases over one million entries: adding with "primary"+i and
					// "sub"+i keys, then updating by primary key, then by sub key. start is reset
					// before each phase and the elapsed milliseconds are printed after it.
					MultiKeyDictionary<String,int> testDictionary = new MultiKeyDictionary<String,int>();
					
					Console.WriteLine("adding " + times + " elements to multikey...");
					
					long start = Bus.ToUnixTimeMilliseconds();
					
					for(int i=0;i<times;++i)
						testDictionary.Add("primary" + i,"sub" + i,i);
					
					Console.WriteLine(Bus.ToUnixTimeMilliseconds()-start);
					
					Console.WriteLine("updating " + times + " elements to multikey by primary key...");
					
					start = Bus.ToUnixTimeMilliseconds();
					
					for(int i=0;i<times;++i)
						testDictionary["primary" + i] = i + 1;
					
					Console.WriteLine(Bus.ToUnixTimeMilliseconds()-start);
					
					Console.WriteLine("updating " + times + " elements to multikey by sub key...");
					
					start = Bus.ToUnixTimeMilliseconds();
					
					for(int i=0;i<times;++i)
						testDictionary["sub" + i] = i+1;
					
					Console.WriteLine(Bus.ToUnixTimeMilliseconds()-start);
					
					// A standard Dictionary with primary keys only runs the same add and update
					// loops, as a baseline for the timings above.
					Dictionary<String,int> stdDictionary = new Dictionary<String,int>();
					
					Console.WriteLine("adding " + times + " elements to dictionary...");
					
					start = Bus.ToUnixTimeMilliseconds();
					
					for(int i=0;i<times;++i)
						stdDictionary.Add("primary" + i,i);
					
					Console.WriteLine(Bus.ToUnixTimeMilliseconds()-start);
					
					Console.WriteLine("updating " + times + " elements to dictionary...");
					
					start = Bus.ToUnixTimeMilliseconds();
					
					for(int i=0;i<times;++i)
						stdDictionary["primary" + i] = i+1;
					
					Console.WriteLine(Bus.ToUnixTimeMilliseconds()-start);
					
					break;
				}
			}
		}
		
		/// <summary>
		/// A Reference built with null for both base constructor arguments, carrying only an
		/// integer used as its address.
		/// </summary>
		public class FakeObject : Reference {
			
			private int reference;
			
			public FakeObject(int reference) : base(null,null) {
				this.reference = reference;
			}
			
			public int GetAddress() {
				return reference;
			}
			
			public override String ToString() {
				// "x4" gives lowercase hex padded to at least four digits, so 13 prints as
				// "Reference(0x000d)", the text the reference concatenation checks expect.
				return "Reference(0x" + GetAddress().ToString("x4") + ")";
			}
			
		}
		
	}
	
}
