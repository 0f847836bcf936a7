const { test, before, after } = require('node:test');
const assert = require('node:assert');
const fs = require('fs'), os = require('os'), path = require('path');
const { Jimp } = require('jimp');
const { setup, listen, until } = require('./helper');

let t, other, url;
const png = (file, width, height) => {
  fs.mkdirSync(path.dirname(file), { recursive: true });
  return new Jimp({ width, height, color: 0xff0000ff }).write(file);
};
const width = async f => (await until(() => fs.existsSync(f) && Jimp.read(f))).width;
const images = () => t.read('pg/images/@images');
// Runs an Aw method in the page, and gives the chain's result.
const run = (page, fn, ...args) => page.evaluate(([fn, args]) => new Promise(done =>
  new Awaiter.Await().addAw(eval(fn), ...args).addDx(aw => done(aw.result)).commit()), [fn, args]);

before(async () => {
  t = await setup();
  t.pages('A');
  const dir = fs.mkdtempSync(path.join(os.tmpdir(), 'other-'));
  await png(path.join(dir, 'y.png'), 300, 150);
  other = await listen(dir);
  url = `http://127.0.0.1:${other.address().port}/data/y.png`;
});
after(() => Promise.all([t.close(), new Promise(done => other.close(done))]));

test('UpdateFileAw gives the modifier the blob, or null, and stores its output with a backup', async () => {
  const page = await t.open();
  const update = () => page.evaluate(() => new Promise(done => {
    let got;
    FileManager.updateFileAw(Awaiter.Await.asyncAw, 'pg/test', 'blob', (d, o) => { got = d; o[0] = { n: (d ? d.n : 0) + 1 }; }, () => done(got));
  }));
  assert.strictEqual(await update(), null);
  assert.deepStrictEqual(await update(), { n: 1 });
  assert.deepStrictEqual([t.read('pg/test/blob'), t.read('pg/test/blob.bak')], [{ n: 2 }, { n: 1 }]);
});

test('UpdateImageDataAw records a local image and one from another address, with thumbnails', async () => {
  await png(t.file('pg/images/x.png'), 200, 100);
  const page = await t.open();
  await run(page, 'ImageManager.updateImageDataAw', 'data/pg/images/x.png');
  await run(page, 'ImageManager.updateImageDataAw', url);
  const x = 'data/pg/images/x.png', { [x]: local, [url]: outside } = images();
  assert.deepStrictEqual(local, { path: x, master: x, source: x, thumb: 'data/pg/images/tn.x.png', width: 200, height: 100 });
  assert.match(outside.thumb, /^data\/pg\/images\/tn\.\w+\.png$/);
  assert.deepStrictEqual({ ...outside, thumb: 0 }, { path: null, master: null, source: url, thumb: 0, width: 300, height: 150 });
  assert.deepStrictEqual([await width(t.file('pg/images/tn.x.png')), await width(t.file(outside.thumb.slice(5)))], [100, 100]);
});

test('ThumbToFullAw gives the image of a thumbnail, or the url itself', async () => {
  const page = await t.open();
  const outside = images()[url].thumb;
  assert.strictEqual(await run(page, 'ImageManager.thumbToFullAw', 'data/pg/images/tn.x.png'), 'data/pg/images/x.png');
  assert.strictEqual(await run(page, 'ImageManager.thumbToFullAw', outside), url);
  assert.strictEqual(await run(page, 'ImageManager.thumbToFullAw', 'data/nope.png'), 'data/nope.png');
  fs.renameSync(t.file('pg/images/@images'), t.file('saved'));
  assert.strictEqual(await run(page, 'ImageManager.thumbToFullAw', outside), outside);
  fs.renameSync(t.file('saved'), t.file('pg/images/@images'));
});

test('ClearThumbsAw deletes the thumbnail files and clears them in the catalogue', async () => {
  const page = await t.open(), thumbs = Object.values(images()).map(i => t.file(i.thumb.slice(5)));
  await run(page, 'ImageManager.clearThumbsAw');
  await until(() => thumbs.every(f => !fs.existsSync(f)));
  assert.deepStrictEqual(Object.values(images()).map(i => i.thumb), [null, null]);
});

test('Add images stores the images picked and records them', async () => {
  const page = await t.manager(await t.open());
  const [chooser] = await Promise.all([page.waitForEvent('filechooser'), page.click('text=Add images')]);
  await chooser.setFiles({ name: 'my pic.png', mimeType: 'image/png', buffer: await new Jimp({ width: 40, height: 30, color: 0xff }).getBuffer('image/png') });
  await until(() => images()['data/pg/images/my_pic.png']);
  assert.strictEqual(await width(t.file('pg/images/tn.my_pic.png')), 100);
});

test('Collect images, in GodMode only, updates the page\'s images and those stored, thumbnails made again', async () => {
  assert.strictEqual(await (await t.manager(await t.open())).locator('text=Collect images').count(), 0);
  fs.rmSync(t.file('pg/images/@images'));
  await png(t.file('pg/images/z.png'), 120, 60);
  const page = await t.manager(await t.open('', () => localStorage.GodMode = 'true'));
  await page.evaluate(url => $('body').append($('<img>').attr('src', url)), url);
  await page.click('text=Collect images');
  const want = [url, ...['my_pic', 'x', 'z'].map(n => `data/pg/images/${n}.png`)];
  await until(() => want.every(u => images()[u]) && Object.keys(images()).length === 4, 10000);
  for (const i of Object.values(images())) assert.strictEqual(await width(t.file(i.thumb.slice(5))), 100);
});
